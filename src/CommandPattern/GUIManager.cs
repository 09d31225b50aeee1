using UnityEngine;

namespace CommandPattern
{
   /// <summary>
   /// The in-game control buttons that are not side buttons.
   /// </summary>
   public class GUIManager : MonoBehaviour
   {
      public GameObject ClimbButton;
   }
}
