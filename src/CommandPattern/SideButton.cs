using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CommandPattern
{
   /// <summary>
   /// A screen-side button that reports whether it is held, and when it is let go.
   /// </summary>
   public class SideButton : Button
   {
      public UnityEvent OnButtonReleased = new UnityEvent();

      public bool isPressed { get; private set; }

      public override void OnPointerDown(PointerEventData eventData)
      {
         base.OnPointerDown(eventData);
         isPressed = true;
      }

      public override void OnPointerUp(PointerEventData eventData)
      {
         base.OnPointerUp(eventData);
         isPressed = false;
         OnButtonReleased.Invoke();
      }
   }
}
