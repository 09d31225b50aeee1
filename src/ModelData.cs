using System.Collections.Generic;

/// <summary>
/// The ram parts that exist; a part's id in the owned lists is its index here.
/// </summary>
public static class ModelData
{
    public static class Faces
    {
        public static ModelPart Face = new ModelPart("Face", 4);
    }

    public static ModelPart Horns = new ModelPart("Horns", 4);
}

public class ModelPart
{
    public List<string> modelPartElements = new List<string>();

    public ModelPart(string partName, int count)
    {
        for (int i = 0; i < count; i++)
        {
            modelPartElements.Add(partName + i);
        }
    }
}

/// <summary>
/// The material sets (palettes) a ram can wear, by id.
/// </summary>
public static class MaterialData
{
    public static List<string> MaterialSets = new List<string> { "MaterialSet0", "MaterialSet1", "MaterialSet2", "MaterialSet3" };
}
