/*
 * Reads keyboard and on-screen input each frame for the locally owned player and turns it into
 * Command objects. The joystick, the side buttons, and A and D rotate; holding W or both side
 * buttons starts or sustains a dash, and releasing them finishes it. Awake finds the UI controls
 * by object name, builds all commands once and binds the UI release events. Remote copies skip
 * setup and input entirely. isUnlocked gates everything except the developer reset key, and
 * locking also disables and stops the dash.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;

namespace CommandPattern
{
   public class InputHandler : MonoBehaviourPun
   {
      private Command moveJoystick;
      private Command actionJoystick;
      private Command buttonR;
      private Command moveKeyboard;
      private Command rotateKeyboard;
      private Command startDash;
      private Command finishDash;
      private Command dash;
      private Command leftButton, rightButton;
      private Command leftAndRightButtonsPressed;
      private Command leftOrRightButtonsReleased;
      private Command leftAndRightButtonsReleased;

      private SimpleRotate tempButton;

      public float movementForceFactor = 25;
      public float dashManaCostPerSec = 33;
      public float rotationSpeed = 5;
      public static InputHandler Instance;
      public GUIManager guiManager;

      private VJoy leftJoystick, rightJoystick;
      public bool isLocked;
      bool _isUnlocked = true;
      private bool isChargingDash;

      /// <summary>
      /// Locking disables dash through CanDash, whose setter already finishes the dash, so the
      /// extra FinishDash call returns early because no dash is running. Unlocking restarts the
      /// dash force ramp.
      /// </summary>
      public bool isUnlocked
      {
         get
         {
            return _isUnlocked;
         }

         set
         {
            if (!value)
            {
               dashCommandReceiver.CanDash = false;

               dashCommandReceiver.FinishDash(false, false);
            }
            else
            {
               dashCommandReceiver.CanDash = true;
            }

            _isUnlocked = value;
         }
      }

      public SideButton leftUIButton, rightUIButton;

      public DashCommandReceiver dashCommandReceiver;

      private void Awake()
      {
         // Remote copies return before setting Instance, so Instance refers to the local player's
         // handler.
         if (!photonView.IsMine)
            return;

         Instance = this;
         isLocked = false;
         // FindObjectsOfTypeAll also returns inactive objects, so controls are found even when
         // their UI is hidden; matching is by exact object name.
         foreach (var obj in Resources.FindObjectsOfTypeAll<VJoy>())
         {
            switch (obj.name)
            {
               case "LeftJoystickContainer":
                  leftJoystick = obj;
                  break;
               default:
                  break;
            }
         }

         foreach (var obj in Resources.FindObjectsOfTypeAll<SideButton>())
         {
            switch (obj.name)
            {
               case "LeftSideButton":
                  leftUIButton = obj;
                  break;
               case "RightSideButton":
                  rightUIButton = obj;
                  break;
               default:
                  break;
            }
         }

         guiManager = FindObjectOfType<GUIManager>();

         moveJoystick = new Move(gameObject, leftJoystick, movementForceFactor);
         buttonR = new Reset(gameObject);
         rotateKeyboard = new KeyboardRotate(gameObject, rotationSpeed / 10);
         moveKeyboard = new KeyboardMove(gameObject, movementForceFactor);
         leftButton = new SimpleRotate(gameObject, SimpleRotate.Direction.left, rotationSpeed);
         rightButton = new SimpleRotate(gameObject, SimpleRotate.Direction.right, rotationSpeed);
         // Pressing W or both buttons starts a dash. A single release finishes after the default
         // delay, while releasing everything finishes at once.
         leftAndRightButtonsPressed = new StartDash(dashCommandReceiver);
         leftOrRightButtonsReleased = new FinishDash(dashCommandReceiver);
         leftAndRightButtonsReleased = new FinishDash(dashCommandReceiver);
         ((FinishDash)leftAndRightButtonsReleased).withDelay = false;


         BindInputWithGUI();
      }

      private void Update()
      {
         if (!photonView.IsMine)
            return;

         // Input is ignored outside the running game state.
         if (GameplayController.Instance.gameState != GameplayController.GameState.GameRunning)
            return;

         HandleInput();
      }

      public void HandleInput()
      {

         // The developer respawn key works even while input is locked.
         if (Input.GetKeyDown(KeyCode.R) && GameController.Instance.devModeEnabled)
            buttonR.Execute();

         if (!isUnlocked)
            return;

         if (leftJoystick.Input.magnitude > 0.0f)
         {
            moveJoystick.Execute();
         }

         if (Input.GetKey(KeyCode.A))
         {
            leftButton.Execute();
         }

         if (Input.GetKey(KeyCode.D))
         {
            rightButton.Execute();
         }

         // W takes priority: while it is held, the side buttons are not read in this chain. One
         // side button alone rotates, and both together dash.
         if (Input.GetKey(KeyCode.W))
         {
            leftAndRightButtonsPressed.Execute();
            isChargingDash = true;
         }
         else if (leftUIButton.isPressed && !rightUIButton.isPressed)
         {
            leftButton.Execute();
         }
         else if (rightUIButton.isPressed && !leftUIButton.isPressed)
         {
            rightButton.Execute();
         }
         else if (leftUIButton.isPressed && rightUIButton.isPressed)
         {
            leftAndRightButtonsPressed.Execute();
         }

         // Without a W release, the branch below runs every frame neither W nor a side button is
         // held. FinishDash ignores it unless dashing.
         if (Input.GetKeyUp(KeyCode.W))
         {
            // Releasing W finishes with a delay, so a quick re-press keeps the dash going.
            leftOrRightButtonsReleased.Execute();
            isChargingDash = false;
         }
         else if (!Input.GetKey(KeyCode.W) && !leftUIButton.isPressed && !rightUIButton.isPressed)
         {
            leftAndRightButtonsReleased.Execute();
         }
      }

      /// <summary>
      /// Each side button's release finishes the dash through the delayed command, and the climb
      /// button counts taps on the local player.
      /// </summary>
      private void BindInputWithGUI()
      {
         EventTrigger.Entry pointerDown = new EventTrigger.Entry();
         EventTrigger.Entry pointerUp = new EventTrigger.Entry();

         pointerDown.eventID = EventTriggerType.PointerDown;
         pointerDown.callback.AddListener((eventData) => { isChargingDash = true; });

         pointerUp.eventID = EventTriggerType.PointerUp;
         pointerUp.callback.AddListener((eventData) => { isChargingDash = false; finishDash.Execute(); });

         guiManager.ClimbButton.GetComponent<Button>().onClick.AddListener(() => { PlayerManager.LocalPlayerManagerInstance.CurrentNumTaps++; });

         leftUIButton.OnButtonReleased.AddListener(() => { leftOrRightButtonsReleased.Execute(); });
         rightUIButton.OnButtonReleased.AddListener(() => { leftOrRightButtonsReleased.Execute(); });
      }

      /// <summary>
      /// Swaps which rotation each input triggers, reversing A and D and the side buttons alike.
      /// </summary>
      public void SwapButtons()
      {
         tempButton = (SimpleRotate)rightButton;
         rightButton = leftButton;
         leftButton = tempButton;
      }

   }
}
