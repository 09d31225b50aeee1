/*
 * Steers the target from a virtual joystick. The input is rotated by the camera's yaw, and its x
 * component turns the target about the vertical axis. No turn happens once the PlayerManager's
 * facing-to-movement angle reaches 75 degrees either way. The constructor fills a list with 25
 * zero vectors as the window for getAveragedInput.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CommandPattern
{
   public class Move : Command
   {
      private VJoy movementJoystick;
      private float movementForceFactor;
      private Vector3 averagedInput;

      private List<Vector3> inputList;
      private List<Vector3> emptyInputList;
      private Vector3 facing;
      private int inputAt;
      private float maxVelocityMagnitude;

      private int inputListSize = 25;
      float rotSpeed = 3;

      public Move(GameObject target, VJoy movementJoystick, float movementForceFactor)
      {
         this.target = target;
         this.movementJoystick = movementJoystick;
         this.movementForceFactor = movementForceFactor;

         emptyInputList = new List<Vector3>();

         for (int i = 0; i < inputListSize; i++)
         {
            emptyInputList.Add(Vector3.zero);
         }

         inputList = new List<Vector3>(emptyInputList);
      }

      public override void Execute()
      {
         if (Mathf.Abs(target.GetComponent<PlayerManager>().facingMovementAngle) < 75f)
         {
            Vector3 compensatedJoystickInput = CompensateByCameraAngle(movementJoystick.Input);
            Vector3 rotation = new Vector3(0, compensatedJoystickInput.x, 0);

            // Applied per call without frame-time scaling: rotSpeed 3 turns 3 degrees per unit of
            // x.
            target.transform.Rotate(rotation * rotSpeed);
         }
      }

      private Vector3 CompensateByCameraAngle(Vector3 direction)
      {
         Quaternion rotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
         return rotation * direction;
      }

      /// <summary>
      /// Slides a fixed-size window by dropping the oldest entry and appending the new one, so the
      /// list keeps its 25 entries, then averages over the newest entries counted by inpAt.
      /// </summary>
      private Vector3 getAveragedInput(List<Vector3> inpLst, Vector3 newVal, ref int inpAt)
      {
         Vector3 averagedInput = Vector3.zero;

         inpLst.RemoveAt(0);
         inpLst.Add(newVal);



         inpAt = inputAt == inpLst.Count ? inpLst.Count : inpAt + 1;

         for (int i = inpLst.Count - 1; i > (inpLst.Count - 1 - inpAt); i--)
         {
            averagedInput += inpLst[i];
         }

         return averagedInput / (inpAt + 1);
      }



   }
}
