/*
 * Shared, read-only clip definitions that CharacterAnimator plays. Each clip names a sheet page
 * and the cell for every direction and frame, along with its timing, looping flag and priority.
 * With the start-cell constructor, a cell is the direction's start cell plus frame times stride.
 * For example, CasualWalk at direction index 1, frame 3 gives 40 + 3 = 43. The animator compares
 * clips by reference (Current == anim), so callers must pass these static instances rather than
 * building equal copies.
 */
namespace MMORPG.Game.Animation
{
    /// <summary>
    /// Mapa nome-legível → clip (page + cells por direção) nos sheets do Character Creator.
    /// </summary>
    public static class PageCellMap
    {
        /// <summary>
        /// Every idle and movement clip shares this priority. Switching between them through a
        /// non-forced Play is therefore never refused, because the block only applies when the
        /// current priority is strictly greater.
        /// </summary>
        public const int PrioLocomotion = 15;
        /// <summary>
        /// Threshold for CharacterAnimator.IsInAction. A non-looping clip at or above 60 that has
        /// not completed keeps velocity from changing the facing. Locomotion clips at 15 never
        /// trigger this.
        /// </summary>
        public const int PrioDrawSheath = 60;
        public const int PrioParry      = 70;
        public const int PrioDodge      = 75;
        /// <summary>
        /// While an attack clip is still unfinished, UpdateFromVelocity's non-forced Play of a
        /// 15-priority locomotion clip is ignored. Once the last frame fires OnComplete, the attack
        /// stops blocking because it does not loop.
        /// </summary>
        public const int PrioAttack     = 80;
        /// <summary>
        /// Hurt outranks attacks, so a non-forced attack request during Hurt is dropped. The
        /// Trigger methods pass forceRestart, which skips the priority check entirely.
        /// </summary>
        public const int PrioHurt       = 90;
        /// <summary>
        /// Dead and Downed (100 - 5 = 95) both loop, so they block every lower-priority non-forced
        /// Play for as long as they remain current. UpdateFromVelocity also returns early while
        /// either flag is set.
        /// </summary>
        public const int PrioDead       = 100;

        // CasualIdle — 1 frame estático por direção (cells 0/8/16/24).
        public static readonly AnimationDef CasualIdle = new AnimationDef(
            "casual_idle", "p1",
            frameCount: 1, frameDuration: 0f,
            startCellPerDir: new[] { 0, 8, 16, 24 },
            cellStride: 1, loops: false, priority: PrioLocomotion);

        // CasualIdleToeTap — 3 frames a partir de 32/40/48/56 no p4.
        public static readonly AnimationDef CasualIdleToeTap = new AnimationDef(
            "casual_idle_toetap", "p4",
            frameCount: 3, frameDuration: 0.24f,
            startCellPerDir: new[] { 32, 40, 48, 56 },
            cellStride: 1, loops: false, priority: PrioLocomotion);

        // CasualIdleSit — frame único 37/45/53/61. Usado após idle longo.
        public static readonly AnimationDef CasualIdleSit = new AnimationDef(
            "casual_idle_sit", "p4",
            frameCount: 1, frameDuration: 0f,
            startCellPerDir: new[] { 37, 45, 53, 61 },
            cellStride: 1, loops: false, priority: PrioLocomotion);

        // CasualWalk — walk cycle 6 frames.
        public static readonly AnimationDef CasualWalk = new AnimationDef(
            "casual_walk", "p1",
            frameCount: 6, frameDuration: 0.135f,
            startCellPerDir: new[] { 32, 40, 48, 56 },
            cellStride: 1, loops: true, priority: PrioLocomotion);

        // CasualRun — 6 frames não contíguos por direção.
        public static readonly AnimationDef CasualRun = new AnimationDef(
            "casual_run", "p1",
            frameDuration: 0.095f,
            cellsPerDirFrame: new[,] {
                { 32, 33, 38, 35, 36, 39 },
                { 40, 41, 46, 43, 44, 47 },
                { 48, 49, 54, 51, 52, 55 },
                { 56, 57, 62, 59, 60, 63 },
            },
            loops: true, priority: PrioLocomotion);

        // Combat Idle — pONE2, com arma em punho.
        public static readonly AnimationDef CombatIdle = new AnimationDef(
            "combat_idle", "pONE2",
            frameCount: 4, frameDuration: 0.18f,
            startCellPerDir: new[] { 0, 8, 16, 24 },
            cellStride: 1, loops: true, priority: PrioLocomotion);

        // Combat Move — pONE2, andar com arma em punho.
        public static readonly AnimationDef CombatMove = new AnimationDef(
            "combat_move", "pONE2",
            frameCount: 4, frameDuration: 0.13f,
            startCellPerDir: new[] { 4, 12, 20, 28 },
            cellStride: 1, loops: true, priority: PrioLocomotion);

        // Melee alternating combos (CharacterAnimator alterna slash1/slash2).
        public static readonly AnimationDef Slash1 = new AnimationDef(
            "slash1", "pONE3",
            frameCount: 4, frameDuration: 0.08f,
            startCellPerDir: new[] { 0, 8, 16, 24 },
            cellStride: 1, loops: false, priority: PrioAttack);

        /// <summary>
        /// Slash2 uses the same pONE3 rows as Slash1, shifted by 4 cells. For direction index 2,
        /// Slash1 covers cells 16–19 and Slash2 covers 20–23. TriggerAttack alternates the two, and
        /// the alternation resets to Slash1 after a gap longer than _comboResetTime.
        /// </summary>
        public static readonly AnimationDef Slash2 = new AnimationDef(
            "slash2", "pONE3",
            frameCount: 4, frameDuration: 0.08f,
            startCellPerDir: new[] { 4, 12, 20, 28 },
            cellStride: 1, loops: false, priority: PrioAttack);

        // Thrust — pONE3, 4 frames.
        public static readonly AnimationDef Thrust = new AnimationDef(
            "thrust", "pONE3",
            frameCount: 4, frameDuration: 0.08f,
            startCellPerDir: new[] { 32, 40, 48, 56 },
            cellStride: 1, loops: false, priority: PrioAttack);

        // Shield Bash — pONE3, 4 frames.
        public static readonly AnimationDef ShieldBash = new AnimationDef(
            "shield_bash", "pONE3",
            frameCount: 4, frameDuration: 0.08f,
            startCellPerDir: new[] { 36, 44, 52, 60 },
            cellStride: 1, loops: false, priority: PrioAttack);

        // ShootStraight — pBOW3, 8 frames.
        public static readonly AnimationDef ShootStraight = new AnimationDef(
            "shoot_straight", "pBOW3",
            frameCount: 8, frameDuration: 0.07f,
            startCellPerDir: new[] { 32, 40, 48, 56 },
            cellStride: 1, loops: false, priority: PrioAttack);

        /// <summary>
        /// Eight frames with stride 1 fill a whole 8-cell row per direction, for example cells 0–7
        /// for direction index 0. ShootStraight takes the rows starting at 32 on the same page.
        /// </summary>
        public static readonly AnimationDef ShootUp = new AnimationDef(
            "shoot_up", "pBOW3",
            frameCount: 8, frameDuration: 0.07f,
            startCellPerDir: new[] { 0, 8, 16, 24 },
            cellStride: 1, loops: false, priority: PrioAttack);

        // Hurt — 3 frames por direção, percorridos de trás pra frente.
        public static readonly AnimationDef Hurt = new AnimationDef(
            "hurt", "p1",
            frameDuration: 0.085f,
            cellsPerDirFrame: new[,] {
                {  4,  3,  0 },
                { 12, 11,  8 },
                { 20, 19, 16 },
                { 28, 27, 24 },
            },
            loops: false, priority: PrioHurt);

        // Downed — frame único em loop enquanto caído.
        public static readonly AnimationDef Downed = new AnimationDef(
            "downed", "p4",
            frameCount: 1, frameDuration: 0f,
            startCellPerDir: new[] { 37, 45, 53, 61 },
            cellStride: 1, loops: true, priority: PrioDead - 5);

        // Dead — frame único em loop (corpo).
        public static readonly AnimationDef Dead = new AnimationDef(
            "dead", "pONE1",
            frameCount: 1, frameDuration: 0f,
            startCellPerDir: new[] { 7, 15, 23, 31 },
            cellStride: 1, loops: true, priority: PrioDead);

        // Enemy melee swing — mesmas cells do Slash1, um pouco mais lento.
        public static readonly AnimationDef EnemyMeleeSwing = new AnimationDef(
            "enemy_melee_swing", "pONE3",
            frameCount: 4, frameDuration: 0.085f,
            startCellPerDir: new[] { 0, 8, 16, 24 },
            cellStride: 1, loops: false, priority: PrioAttack);
    }
}
