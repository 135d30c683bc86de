using Cysharp.Threading.Tasks;
using MMORPG.Game.Animation;
using MMORPG.Network;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

namespace MMORPG.Game
{
    /// <summary>
    /// Reads keyboard + mouse, builds client->server input frames and
    /// throttles them to <see cref="sendRateHz"/>.
    /// WASD (or arrows) drive movement; the left mouse button triggers an
    /// attack aimed at the mouse cursor.
    /// </summary>
    public class InputHandler : MonoBehaviour
    {
        /// <summary>
        /// Values of 1 or less are clamped to 1 Hz in Start. The default of 30 gives an interval of
        /// about 0.033 s.
        /// </summary>
        [SerializeField] private float sendRateHz = 30f;

        private Camera _cam;
        private float _sendInterval;
        private float _sendTimer;
        private const int AttackStaminaCost = 15;

        private void Start()
        {
            _cam = Camera.main;
            _sendInterval = 1f / Mathf.Max(1f, sendRateHz);
        }

        private void Update()
        {
            // Attack input is read every frame, so the local animation starts at once while wire
            // frames go out at the send rate.
            HandleAttackInput();

            _sendTimer += Time.deltaTime;
            if (_sendTimer < _sendInterval) return;
            // Resetting to zero drops the leftover time, so the real send rate can fall slightly
            // below sendRateHz.
            _sendTimer = 0f;
            SendFrame().Forget();
        }

        private void HandleAttackInput()
        {
            if (UI.ChatUI.IsTyping || NetClient.Instance == null) return;

            var mouse = Mouse.current;
            if (mouse == null) return;

            // Skip when pointer is over UI (inventory drags, buttons, etc.)
            // so a click on the left panel doesn't also swing the weapon.
            bool overUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            if (!mouse.leftButton.isPressed || overUI) return;

            var self = GameManager.Instance?.SelfEntity;
            var charAnim = self != null ? self.GetComponent<CharacterAnimator>() : null;
            if (charAnim == null) return;

            if (charAnim.Downed) return;
            if (SafeZone.Contains(self.transform.position)) return;
            // Skip the optimistic trigger when an action is already running
            // so we don't thrash the linger interpolation.
            if (charAnim.IsInAction) return;
            // This is 0 when the inventory or its equipment is not available.
            var equippedWeaponId = UI.InventoryUI.Instance?.Equipment?.weapon ?? 0u;
            if (UI.HUDController.CurrentStamina < AttackStaminaCost) return;

            var dir = ComputeMouseDir();
            if (dir.sqrMagnitude > 0.01f)
            {
                // Storing the direction makes the next wire frame aim where the animation faces.
                _facingDir = dir;
                charAnim.SetFacingFromVector(dir);
            }

            // Pick the action anim from the item's family rather than weapon id.
            var anim = UI.ItemInfo.AttackAnimOf(equippedWeaponId);
            switch (anim)
            {
                case UI.ItemInfo.AttackAnim.Thrust: charAnim.TriggerThrust(); break;
                case UI.ItemInfo.AttackAnim.Shoot:  charAnim.TriggerShoot();  break;
                default:                            charAnim.TriggerAttack(); break;
            }
        }

        /// <summary>
        /// Builds the held-direction vector for the current mouse cursor and
        /// the local player's world position. Returns Vector2.zero when the
        /// inputs aren't available (camera null, mouse null, no self entity).
        /// </summary>
        private Vector2 ComputeMouseDir()
        {
            if (_cam == null) _cam = Camera.main;
            if (_cam == null) return Vector2.zero;
            var mouse = Mouse.current;
            if (mouse == null) return Vector2.zero;
            var self = GameManager.Instance?.SelfEntity;
            if (self == null) return Vector2.zero;
            var sp = (Vector3)mouse.position.ReadValue();
            // Depth is set to the camera's distance from z = 0, so the cursor is converted onto
            // the plane where entities sit.
            sp.z = -_cam.transform.position.z;
            var mouseWorld = (Vector2)_cam.ScreenToWorldPoint(sp);
            var playerWorld = (Vector2)self.transform.position;
            var dir = mouseWorld - playerWorld;
            // A cursor within 0.1 units of the player yields zero, and callers then keep the
            // previous facing.
            return dir.sqrMagnitude >= 0.01f ? dir.normalized : Vector2.zero;
        }

        /// <summary>
        /// E-key interact is event-driven (key-down + Forget), not throttled to
        /// the input send rate.
        /// </summary>
        private void LateUpdate()
        {
            if (UI.ChatUI.IsTyping || NetClient.Instance == null) return;
            var kb = Keyboard.current;
            if (kb == null) return;
            // wasPressedThisFrame is true for a single frame, so holding E sends one interact.
            if (kb.eKey.wasPressedThisFrame)
                NetClient.Instance.SendInteract().Forget();
        }

        private async UniTaskVoid SendFrame()
        {
            if (NetClient.Instance == null) return;

            var kb = Keyboard.current;
            var mouse = Mouse.current;
            bool typing = UI.ChatUI.IsTyping;

            Vector2 move = Vector2.zero;
            if (kb != null && !typing)
            {
                if (kb.wKey.isPressed || kb.upArrowKey.isPressed) move.y += 1f;
                if (kb.sKey.isPressed || kb.downArrowKey.isPressed) move.y -= 1f;
                if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) move.x -= 1f;
                if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) move.x += 1f;
                // Opposite keys cancel to zero. A diagonal (1, 1) has length about 1.41 and
                // becomes about (0.707, 0.707), while a single axis stays at length 1.
                if (move.sqrMagnitude > 1f) move = move.normalized;
            }

            // Actions lock movement client-side too.
            var self = GameManager.Instance?.SelfEntity;
            var charAnim = self != null ? self.GetComponent<CharacterAnimator>() : null;
            if (charAnim != null && charAnim.IsInAction) move = Vector2.zero;

            // This is a bitfield of Buttons flags, rebuilt from scratch for every frame.
            uint buttons = 0;
            // Skip attack buttons entirely if the pointer is over a UI element
            // (inventory, vault, buttons) so dragging an item doesn't also swing
            // the weapon. Movement (WASD) is still honored.
            bool overUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            // Stamina gate mirrors InputHandler.HandleAttackInput.
            bool hasStamina = UI.HUDController.CurrentStamina >= AttackStaminaCost;
            // Mirrors InputHandler.HandleAttackInput: gate the wire bitfield on
            // the same conditions so the local animation and the wire state
            // can't drift apart.
            bool downedNow = charAnim != null && charAnim.Downed;
            bool inSafeNow = self != null && SafeZone.Contains(self.transform.position);
            if (mouse != null && !typing && !overUI)
            {
                if (mouse.leftButton.isPressed && hasStamina && !downedNow && !inSafeNow) buttons |= Buttons.Primary;
                if (mouse.rightButton.isPressed && !downedNow && !inSafeNow) buttons |= Buttons.Secondary;
            }
            if (kb != null && !typing)
            {
                // Dash is not subject to the UI, stamina, downed or safe-zone gates.
                if (kb.spaceKey.isPressed || kb.leftShiftKey.isPressed) buttons |= Buttons.Dash;
            }

            var newDir = ComputeMouseDir();
            if (newDir.sqrMagnitude > 0.01f) _facingDir = newDir;
            // lookAt is a world point 10 units along the facing from the player, or from the
            // origin when there is no self entity. _facingDir starts as down and keeps its last
            // value when the cursor gives no direction.
            Vector2 lookAt = (self != null ? (Vector2)self.transform.position : Vector2.zero) + _facingDir * 10f;

            // Update does not await this call, so a slow send never delays the next frame.
            await NetClient.Instance.SendInput(move, lookAt, buttons);
        }

        private Vector2 _facingDir = Vector2.down;
    }
}
