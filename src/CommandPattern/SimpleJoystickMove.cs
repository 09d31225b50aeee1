/*
 * Turns the target toward the joystick direction, rotated by the camera's yaw, at a rate
 * proportional to how far the stick is pushed. RotateTowards limits each call to maxRotateSpeed ×
 * magnitude × deltaTime radians; for example, full deflection at 3 turns 0.05 rad in a 60 fps
 * frame.
 */
using UnityEngine;

namespace CommandPattern
{
   public class SimpleJoystickMove : Command
   {
      private VJoy movementJoystick;
      private float maxRotateSpeed;

      public SimpleJoystickMove(GameObject target, VJoy movementJoystick, float maxRotateSpeed)
      {
         this.target = target;
         this.movementJoystick = movementJoystick;
         this.maxRotateSpeed = maxRotateSpeed;
      }

      public override void Execute()
      {
         Vector3 compensatedJoystickInput = CompensateByCameraAngle(movementJoystick.Input);

         float rotationSpeed = compensatedJoystickInput.magnitude * maxRotateSpeed;

         float maxRadiansDelta = rotationSpeed * Time.deltaTime;

         Vector3 newDirection = Vector3.RotateTowards(target.transform.forward, compensatedJoystickInput, maxRadiansDelta, 0.0f);

         target.transform.rotation = Quaternion.LookRotation(newDirection);
      }

      /// <summary>
      /// Only the camera's yaw is used, so camera pitch does not tilt the direction.
      /// </summary>
      private Vector3 CompensateByCameraAngle(Vector3 direction)
      {
         Quaternion rotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
         return rotation * direction;
      }

   }
}
