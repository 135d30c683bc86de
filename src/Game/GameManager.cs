/*
 * Drives the game scene from server messages. It subscribes to NetClient and keeps an
 * id-to-EntityRenderer map that WorldSnapshot messages create, update and remove entries from. The
 * entity flagged as self becomes SelfEntity, and the Cinemachine camera follows a CameraTracker
 * object. At start it adds the vault, stats and party panels under the HUD. ProgressUpdate
 * messages post a level-up line in chat, and Kick returns to the Login scene.
 */
using System.Collections.Generic;
using MMORPG.Network;
using UnityEngine;

namespace MMORPG.Game
{
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; private set; }

        public EntityRenderer SelfEntity { get; private set; }
        /// <summary>
        /// Two passes: the first returns an Npc whose SpriteId matches. If none matches, the second
        /// returns whichever Npc the dictionary yields first, so FindVaultEntity can return an Npc
        /// with a different sprite. It returns null only when no Npc exists.
        /// </summary>
        public EntityRenderer FindNpcEntity(uint spriteId = 1)
        {
            foreach (EntityRenderer e in _entities.Values)
                if (e != null && e.Kind == "Npc" && e.SpriteId == spriteId) return e;
            foreach (EntityRenderer e in _entities.Values)
                if (e != null && e.Kind == "Npc") return e;
            return null;
        }
        public EntityRenderer FindVaultEntity() => FindNpcEntity(2);

        /// <summary>Jogador local a até distance da entidade (janelas de NPC fecham ao se afastar).</summary>
        public bool SelfNear(EntityRenderer e, float distance) =>
            SelfEntity != null && e != null && Vector2.Distance(SelfEntity.transform.position, e.transform.position) <= distance;

        /// <summary>
        /// Keyed by server entity id. An entry is added the first time a snapshot lists an unknown
        /// id, and dropped when the id appears in a snapshot's removed list.
        /// </summary>
        private readonly Dictionary<ulong, EntityRenderer> _entities = new();
        private ulong _localPlayerId;
        [SerializeField] private Unity.Cinemachine.CinemachineCamera cinemachineCamera;
        private CameraTracker _cameraTracker;
        /// <summary>
        /// Zero means no level has been recorded yet; HandleLevelProgress uses it to skip the toast
        /// on the first update.
        /// </summary>
        private uint _lastLevel = 0;

        private void Awake()
        {
            // A second manager destroys its whole GameObject, so the first instance stays the
            // singleton.
            if (Instance != null) { Destroy(gameObject); return; }
            Instance = this;
        }

        private void Start()
        {
            // With no network client there is nothing to listen to, so it loads Login without
            // subscribing or building any UI.
            if (NetClient.Instance == null) { UnityEngine.SceneManagement.SceneManager.LoadScene("Login"); return; }
            // Paired with the unsubscribe in OnDestroy so a destroyed manager stops receiving
            // messages.
            NetClient.Instance.OnMessage += OnMessage;
            var es = UnityEngine.EventSystems.EventSystem.current;
            // A press must move 5 pixels before the event system treats it as a drag.
            if (es != null) es.pixelDragThreshold = 5;
            // Each spawn method does nothing if its panel already has an instance or no object
            // named "HUD" exists. It stretches the new object over the full HUD rect.
            SpawnVaultUI();
            SpawnStatsPanel();
            SpawnPartyUI();
        }

        private void SpawnPartyUI()
        {
            if (UI.PartyUI.Instance != null) return;
            var hud = GameObject.Find("HUD"); if (hud == null) return;
            var go = new GameObject("PartyUI", typeof(RectTransform));
            go.transform.SetParent(hud.transform, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            go.AddComponent<UI.PartyUI>();
        }

        private void SpawnVaultUI()
        {
            if (UI.VaultUI.Instance != null) return;
            var hud = GameObject.Find("HUD"); if (hud == null) return;
            var go = new GameObject("VaultUI", typeof(RectTransform));
            go.transform.SetParent(hud.transform, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            go.AddComponent<UI.VaultUI>();
        }

        private void SpawnStatsPanel()
        {
            if (UI.StatsPanelUI.Instance != null) return;
            var hud = GameObject.Find("HUD"); if (hud == null) return;
            var go = new GameObject("StatsPanelUI", typeof(RectTransform));
            go.transform.SetParent(hud.transform, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            go.AddComponent<UI.StatsPanelUI>();
        }

        private void OnDestroy()
        {
            if (NetClient.Instance != null) NetClient.Instance.OnMessage -= OnMessage;
        }

        /// <summary>
        /// Message types other than these four are ignored.
        /// </summary>
        private void OnMessage(ServerMessage msg)
        {
            switch (msg.type)
            {
                case "LoginOk":
                    if (msg.player_id.HasValue) _localPlayerId = msg.player_id.Value;
                    break;
                case "WorldSnapshot":
                    if (msg.snapshot != null) ApplySnapshot(msg.snapshot);
                    break;
                case "Kick":
                    UI.ChatUI.AppendSystem("Expulso: " + (msg.reason ?? "?"));
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
                    break;
                case "ProgressUpdate":
                    HandleLevelProgress(msg);
                    break;
            }
        }

        /// <summary>Toast on level-up: level grew since the last progress update.
        /// The first update only records the level.</summary>
        private void HandleLevelProgress(ServerMessage msg)
        {
            if (!msg.level.HasValue) return;
            uint newLevel = msg.level.Value;
            // Example: the first update with level 5 only stores 5. Then 5 to 7 gives gained 2 and
            // the text shows +6 points. A lower level posts nothing but is still stored.
            if (_lastLevel == 0) { _lastLevel = newLevel; return; }
            if (newLevel > _lastLevel)
            {
                uint gained = newLevel - _lastLevel;
                UI.ChatUI.AppendSystem($"Level up! Agora você é Lv {newLevel} (+{gained * 3} pontos livres).");
            }
            _lastLevel = newLevel;
        }

        private void ApplySnapshot(WorldSnapshot snap)
        {
            // Removals run before updates, so an id that is both removed and listed in entities is
            // destroyed and then created again as a new object.
            if (snap.removed != null)
            {
                foreach (ulong id in snap.removed)
                {
                    if (_entities.TryGetValue(id, out EntityRenderer er))
                    {
                        Destroy(er.gameObject);
                        _entities.Remove(id);
                    }
                }
            }
            // A null entities list still lets the removals above take effect.
            if (snap.entities == null) return;
            foreach (EntitySnapshot es in snap.entities)
            {
                if (_entities.TryGetValue(es.id, out EntityRenderer er))
                {
                    er.ApplySnapshot(es);
                }
                else
                {
                    // The object is named kind_id, e.g. "Npc_42".
                    var go = new GameObject($"{es.kind}_{es.id}");
                    er = go.AddComponent<EntityRenderer>();
                    er.Init(es);
                    _entities[es.id] = er;

                    // is_self is nullable, so only an explicit true counts. SelfEntity is set only
                    // when the entity is first created, not on later snapshots.
                    if (es.is_self == true)
                    {
                        SelfEntity = er;
                        if (cinemachineCamera != null)
                        {
                            // The tracker is created once and placed at the self entity's spawn
                            // position. The camera follows the tracker rather than the entity
                            // itself.
                            if (_cameraTracker == null)
                            {
                                var trackerGO = new GameObject("CameraTracker");
                                _cameraTracker = trackerGO.AddComponent<CameraTracker>();
                                trackerGO.transform.position = go.transform.position;
                            }
                            cinemachineCamera.Follow = _cameraTracker.transform;
                        }
                    }
                }
            }
        }
    }
}
