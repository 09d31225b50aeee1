/*
 * Serializable shapes of the server's title data, filled field by field: named colours with a hex
 * string and a rarity, and integer prices keyed by id in lists grouped under a type string.
 */
using System;
using System.Collections.Generic;

// Title data as JsonUtility reads and writes it: "Prices" is {"data":[{"type":..,"prices":[{"id":..,"value":..}]}]}.

public enum Rarity
{
    Common
}

[Serializable]
public class ServerColor
{
    public string hex;
    public string name;
    public Rarity rarity;
}

[Serializable]
public class ServerColorsHelper
{
    public List<ServerColor> colors;
}

[Serializable]
public class ServerPricesHelper
{
    public List<ServerPrices> data = new List<ServerPrices>();
}

[Serializable]
public class ServerPrices
{
    public string type;
    public List<ServerPrice> prices;
}

[Serializable]
public class ServerPrice
{
    public int id;
    public int value;
}
