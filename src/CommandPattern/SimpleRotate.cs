/*
 * Rotates the target left or right about its local up axis at a speed that shrinks as the
 * facing-to-movement angle grows.
 */
using UnityEngine;

namespace CommandPattern
{
   public class SimpleRotate : Command
   {
      private Direction direction;
      private float maxRotateSpeed;

      private PlayerManager targetManager;

      private float facingAngle;
      private float maxFacingAngle = 75;

      public SimpleRotate(GameObject target, Direction direction, float maxRotateSpeed)
      {
         this.target = target;
         this.direction = direction;
         this.maxRotateSpeed = maxRotateSpeed;
         targetManager = target.GetComponent<PlayerManager>();
      }

      public enum Direction
      {
         left,
         right
      }

      public override void Execute()
      {
         facingAngle = Mathf.Abs(targetManager.facingMovementAngle);
         // The PlayerManager's rotationSpeed is scaled by 1 − angle/75: 0° gives full speed, 37.5°
         // half, and 75° none.
         float rotateSpeed = targetManager.rotationSpeed * (1 - facingAngle / maxFacingAngle);
         // Speed halves while the local player slides or the target is dash-locked.
         if (PlayerManager.LocalPlayerManagerInstance.isSliding || targetManager.isDashLocked)
            rotateSpeed /= 2;

         switch (direction)
         {
            case Direction.left:
               target.transform.Rotate(Vector3.up, -rotateSpeed * Time.deltaTime);
               break;
            case Direction.right:
               target.transform.Rotate(Vector3.up, rotateSpeed * Time.deltaTime);
               break;
            default:
               break;
         }

      }
   }
}
