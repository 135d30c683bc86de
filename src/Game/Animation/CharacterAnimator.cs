using UnityEngine;

namespace MMORPG.Game.Animation
{
    /// <summary>
    /// Tick-based sprite sheet animator. Anexado a GameObject com SpriteRenderer.
    /// Update() avança o frame, anima loopa ou chama OnComplete quando termina.
    ///
    /// Prioridade: um clip de prioridade maior que ainda está tocando bloqueia
    /// chamadas sem forceRestart de clips de prioridade menor.
    /// </summary>
    public class CharacterAnimator : MonoBehaviour
    {
        public AnimationDef Current { get; private set; }
        public Dir CurrentDir { get; private set; } = Dir.S;
        public int CurrentFrame { get; private set; }
        /// <summary>
        /// Before Init or any Play this is 0, not a real cell.
        /// </summary>
        public int CurrentCell => Current == null ? 0 : Current.CellAt(CurrentDir, CurrentFrame);

        // Opt-in: setar true no spawn de NPCs idle pra dar variação ToeTap/Sit.
        // Player local NÃO usa (continua CasualIdle estático).
        [SerializeField] private bool _useAltIdle = false;
        public bool UseAltIdle { get => _useAltIdle; set => _useAltIdle = value; }

        public event System.Action<AnimationDef> OnComplete;

        [SerializeField] private float _runThreshold = 4.5f;     // tile/s — Casual Walk vs Run

        private float _timer;
        private bool  _completeFired;
        private int   _slashCombo;
        private float _lastAttackTime;
        [SerializeField] private float _comboResetTime = 1f;  // janela pra continuação de combo (toggle)
        private float _idleSince;          // Time.time do primeiro frame parado (0 se em movimento)
        private float _lastTapTime;        // último tap do toeTap (pra agendar próximo)
        [SerializeField] private float _idleTapInterval = 3f;   // s entre taps quando parado
        [SerializeField] private float _idleSitDelay = 8f;      // s parado até transição pra sit
        private bool _downed;              // personagem caído
        private bool _dead;
        private bool _facingOverridden;    // true = SetFacingFromVector em curso; pula UpdateDirFromVelocity no UpdateFromVelocity

        /// <summary>
        /// Forced, so this overrides whatever clip was set before.
        /// </summary>
        public void Init()
        {
            Play(PageCellMap.CasualIdle, Dir.S, forceRestart: true);
        }

        /// <summary>
        /// Melee attack — alterna Slash1/Slash2 a cada trigger (toggle puro). Jogador
        /// spamando troca combos por visual variado. Janela de combo reseta o toggle pro
        /// jogador que parou de atacar e volta depois.
        /// </summary>
        public void TriggerAttack()
        {
            // If the gap since the last attack exceeds _comboResetTime (1 s by default), the next
            // swing starts again from Slash1.
            if (Time.time - _lastAttackTime > _comboResetTime)
            {
                _slashCombo = 0;
            }
            AnimationDef pick = _slashCombo == 0 ? PageCellMap.Slash1 : PageCellMap.Slash2;
            // The combo goes 0, 1, 0, 1, so consecutive triggers alternate Slash1 and Slash2.
            _slashCombo = (_slashCombo + 1) % 2;
            _lastAttackTime = Time.time;
            _idleSince = 0f;
            Play(pick, CurrentDir, forceRestart: true);
        }

        /// <summary>
        /// Bow attack — pBOW3 ShootStraight em todas as direções.
        /// </summary>
        public void TriggerShoot()
        {
            PlayAttack(PageCellMap.ShootStraight);
        }

        /// <summary>
        /// Enemy melee attack — clip EnemyMeleeSwing. Sem combo.
        /// </summary>
        public void TriggerEnemySwing()
        {
            PlayAttack(PageCellMap.EnemyMeleeSwing);
        }

        /// <summary>
        /// Hurt — toca quando o personagem toma hit. Sempre reinicia o clip
        /// (re-trigger se outro hit chega durante).
        /// </summary>
        public void TriggerHurt()
        {
            PlayAttack(PageCellMap.Hurt);
        }

        /// <summary>
        /// Personagem caído. Toca Downed em loop.
        /// Setar Downed=false volta pra CasualIdle.
        /// </summary>
        public bool Downed
        {
            get => _downed;
            set
            {
                // Setting the same value again does nothing, so a repeated Downed=true does not
                // restart the clip.
                if (_downed == value) return;
                _downed = value;
                if (value) Play(PageCellMap.Downed, CurrentDir, forceRestart: true);
                else Play(PageCellMap.CasualIdle, CurrentDir, forceRestart: true);
            }
        }

        /// <summary>Morte permanente. Toca Dead (prior 100). Nunca volta sozinho.</summary>
        public bool Dead
        {
            get => _dead;
            set
            {
                if (_dead == value) return;
                _dead = value;
                // Clearing Dead only resets the flag and plays nothing. The Dead clip stays until
                // another Play replaces it.
                if (value) Play(PageCellMap.Dead, CurrentDir, forceRestart: true);
            }
        }

        /// <summary>Thrust — pONE3 4-frame 0.08s/frame.</summary>
        public void TriggerThrust()
        {
            PlayAttack(PageCellMap.Thrust);
        }

        /// <summary>Shield bash — pONE3 4-frame 0.08s/frame.</summary>
        public void TriggerShieldBash()
        {
            PlayAttack(PageCellMap.ShieldBash);
        }

        /// <summary>
        /// This resets the idle clock but leaves _slashCombo alone. _lastAttackTime is still
        /// updated, so a shoot or hurt shortly after a slash keeps the slash toggle alive.
        /// </summary>
        private void PlayAttack(AnimationDef clip)
        {
            _lastAttackTime = Time.time;
            _idleSince = 0f;
            Play(clip, CurrentDir, forceRestart: true);
        }

        /// Reset anims. forceRestart=true garante reset mesmo se mesma clip+dir.
        public void Play(AnimationDef anim, Dir dir, bool forceRestart = false)
        {
            if (anim == null) return;

            // Prioridade simples: se outro anim de prioridade maior está em loop ou
            // ainda não terminou, ignora a chamada (ou usa forceRestart pra preemptar).
            if (!forceRestart && Current != null && Current != anim)
            {
                // A looping clip always blocks lower-priority requests. A one-shot blocks only
                // until OnComplete has fired for it.
                bool currentBlocking = Current.Loops || !_completeFired;
                if (currentBlocking && Current.Priority > anim.Priority) return;
            }

            // Sempre atualiza dir mesmo se mesma clip — tile set (S vs W) depende de dir.
            if (Current == anim && CurrentDir == dir && !forceRestart) return;
            // The frame, the timer and the completion flag are reset only on a clip change or a
            // forced restart.
            if (Current != anim || forceRestart)
            {
                Current = anim;
                CurrentFrame = 0;
                _timer = 0f;
                _completeFired = false;
            }
            CurrentDir = dir;
        }

        // Direction lock: se a velocidade vai na direção oposta ao facing, inverte.
        // Caso contrário só troca quando um eixo domina claramente (1.3x). Evita
        // zigzag em movimento diagonal.
        private void UpdateDirFromVelocity(Vector2 vel)
        {
            bool dirSwitched = false;

            // Primeiro: checa se a velocidade é oposta ao facing atual.
            switch (CurrentDir)
            {
                // Velocity must exceed 0.1 against the facing to flip, so tiny jitter near zero
                // cannot reverse it.
                case Dir.E when vel.x < -0.1f: CurrentDir = Dir.W; dirSwitched = true; break;
                case Dir.W when vel.x > 0.1f:  CurrentDir = Dir.E; dirSwitched = true; break;
                case Dir.N when vel.y < -0.1f: CurrentDir = Dir.S; dirSwitched = true; break;
                case Dir.S when vel.y > 0.1f:  CurrentDir = Dir.N; dirSwitched = true; break;
            }

            // Se não trocou, segue o eixo dominante.
            if (!dirSwitched)
            {
                float absX = Mathf.Abs(vel.x);
                float absY = Mathf.Abs(vel.y);
                // Example: vel (1.0, 0.8) gives 1.0 > 1.04, which is false, and 0.8 > 1.3, which
                // is also false, so the facing is kept.
                if (absX > absY * 1.3f)
                    CurrentDir = vel.x > 0f ? Dir.E : Dir.W;
                else if (absY > absX * 1.3f)
                    CurrentDir = vel.y > 0f ? Dir.N : Dir.S;
                // Diagonal: mantém dir atual — evita flip-flop a cada frame.
            }
        }

        /// <summary>
        /// Define o facing explicitamente e faz o próximo UpdateFromVelocity não
        /// derivar a direção da velocidade. Útil pra alinhar o facing antes de
        /// triggers de attack/shoot quando a velocidade recebida está atrasada.
        /// </summary>
        public void SetFacingFromVector(Vector2 facing)
        {
            // A vector shorter than 0.1 is ignored completely, and the override flag stays unset.
            if (facing.sqrMagnitude < 0.01f) return;
            _facingOverridden = true;
            float absX = Mathf.Abs(facing.x);
            float absY = Mathf.Abs(facing.y);
            // On a tie (|x| == |y|) the horizontal facing wins.
            if (absX >= absY) CurrentDir = facing.x > 0f ? Dir.E : Dir.W;
            else             CurrentDir = facing.y > 0f ? Dir.N : Dir.S;
        }

        public void UpdateFromVelocity(Vector2 vel)
        {
            // Dead/Downed: locomotion não pode sobrescrever a animação.
            if (_dead || _downed) return;

            float speed = vel.magnitude;
            // Update dir primeiro — pick depende de Dir.
            //
            // _facingOverridden=true → SetFacingFromVector setou dir explicitamente;
            // velocity não sobrescreve neste frame. Volta a derivar de velocity no próximo.
            if (!_facingOverridden && !IsInAction && speed > 0.1f) UpdateDirFromVelocity(vel);
            // Cleared on every call, so an override from SetFacingFromVector lasts for exactly one
            // UpdateFromVelocity.
            _facingOverridden = false;

            AnimationDef pick;
            if (speed <= 0.1f)
            {
                // _idleSince is 0 while moving. The first still call starts both clocks, so the
                // first toe tap waits a full _idleTapInterval.
                if (_idleSince <= 0f)
                {
                    _idleSince = Time.time;
                    _lastTapTime = Time.time;
                }
                float idleFor = Time.time - _idleSince;
                // After _idleSitDelay seconds still (8 by default), Sit replaces the toe-tap
                // cycle.
                if (_useAltIdle && idleFor >= _idleSitDelay)
                {
                    pick = PageCellMap.CasualIdleSit;
                }
                else if (_useAltIdle)
                {
                    // A toe tap in progress is kept until it completes. Only after that can a new
                    // tap be scheduled.
                    if (Current == PageCellMap.CasualIdleToeTap && !_completeFired)
                    {
                        pick = PageCellMap.CasualIdleToeTap;
                    }
                    else
                    {
                        if (Time.time - _lastTapTime >= _idleTapInterval)
                        {
                            _lastTapTime = Time.time;
                            // This must be forced because a finished toe tap is still Current. An
                            // unforced Play with the same clip and direction would return without
                            // restarting it.
                            Play(PageCellMap.CasualIdleToeTap, CurrentDir, forceRestart: true);
                            // Returns so that the Play below does not swap the tap straight back
                            // to CasualIdle.
                            return;
                        }
                        pick = PageCellMap.CasualIdle;
                    }
                }
                else
                {
                    pick = PageCellMap.CasualIdle;
                }
            }
            else
            {
                _idleSince = 0f;
                pick = speed >= _runThreshold ? PageCellMap.CasualRun : PageCellMap.CasualWalk;
            }
            // Locomotion nunca força restart — estado parado/andando troca pra clip novo
            // seamless. Attack/Shoot chamam Play(..., forceRestart:true) explicitamente.
            Play(pick, CurrentDir, forceRestart: false);
        }

        private void Update()
        {
            if (Current == null) return;
            // Clips with FrameDuration 0 stay on frame 0 forever and never fire OnComplete. This
            // check also keeps the while loop below from spinning endlessly.
            if (Current.FrameCount <= 0 || Current.FrameDuration <= 0f) return;
            _timer += Time.deltaTime;
            // This loops, rather than using a single if, so a long deltaTime skips several frames.
            // E.g. delta 0.2 s at 0.08 s per frame advances 2 frames and leaves 0.04 s.
            while (_timer >= Current.FrameDuration)
            {
                _timer -= Current.FrameDuration;
                CurrentFrame++;
                if (CurrentFrame >= Current.FrameCount)
                {
                    if (Current.Loops) CurrentFrame = 0;
                    else
                    {
                        CurrentFrame = Current.FrameCount - 1;
                        // OnComplete fires at most once per play of a one-shot. The clip then
                        // holds on its last frame.
                        if (!_completeFired)
                        {
                            _completeFired = true;
                            OnComplete?.Invoke(Current);
                        }
                        break;
                    }
                }
            }
        }

        // True while in a non-loop action above locomotion (attack/hurt etc.) that hasn't finished.
        // While true, velocity doesn't change the facing direction.
        public bool IsInAction =>
            Current != null && !Current.Loops && Current.Priority >= PageCellMap.PrioDrawSheath && !_completeFired;
    }
}
