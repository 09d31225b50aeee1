using UnityEngine;
using UnityEngine.EventSystems;

namespace CommandPattern
{
   /// <summary>
   /// On-screen joystick: a drag from the centre of this object gives Input on the ground plane
   /// (x right, z up the screen), at most 1 long at radius pixels; letting go resets it.
   /// </summary>
   public class VJoy : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
   {
      public float radius = 100f;

      public Vector3 Input { get; private set; }

      public void OnPointerDown(PointerEventData eventData)
      {
         OnDrag(eventData);
      }

      public void OnDrag(PointerEventData eventData)
      {
         Vector3 offset = Vector3.ClampMagnitude(eventData.position - (Vector2)transform.position, radius) / radius;
         Input = new Vector3(offset.x, 0, offset.y);
      }

      public void OnPointerUp(PointerEventData eventData)
      {
         Input = Vector3.zero;
      }
   }
}
