namespace MMORPG.Game.Animation
{
    /// <summary>
    /// Animation clip — sequência de cells com duração por frame e per-direção.
    /// Imutável; instanciar via PageCellMap.CasualIdle etc.
    /// </summary>
    public sealed class AnimationDef
    {
        public readonly string Name;
        public readonly string Page;          // "p1", "pONE3", etc — qual sheet usar
        public readonly int FrameCount;
        public readonly float FrameDuration;  // segundos por frame
        public readonly bool Loops;
        public readonly int Priority;         // maior prioridade interrompe menor

        // cells[dirIndex][frame] = GID
        private readonly int[,] _cells;

        public AnimationDef(
            string name, string page, int frameCount, float frameDuration,
            int[] startCellPerDir, int cellStride = 1, bool loops = false, int priority = 0)
        {
            Name = name;
            Page = page;
            FrameCount = frameCount;
            FrameDuration = frameDuration;
            Loops = loops;
            Priority = priority;
            // The grid always has 4 rows, one per direction, so startCellPerDir needs at least 4
            // entries. Each row counts up from its start cell, e.g. start 32, stride 1, 6 frames
            // gives 32..37.
            _cells = new int[4, frameCount];
            for (int d = 0; d < 4; d++)
            {
                for (int f = 0; f < frameCount; f++) _cells[d, f] = startCellPerDir[d] + f * cellStride;
            }
        }

        /// <summary>
        /// Construtor com matriz cells [dir][frame] pré-computada — usado pra animações
        /// com cells não contíguos por direção.
        /// </summary>
        public AnimationDef(
            string name, string page, float frameDuration,
            int[,] cellsPerDirFrame,
            bool loops = false, int priority = 0)
        {
            Name = name;
            Page = page;
            FrameCount = cellsPerDirFrame.GetLength(1);
            FrameDuration = frameDuration;
            Loops = loops;
            Priority = priority;
            // The caller's array is kept by reference, not copied. Its first dimension is indexed
            // by (int)Dir and must be 4, and FrameCount is taken from its second dimension.
            _cells = cellsPerDirFrame;
        }

        /// <summary>
        /// There is no clamping, so frame must be in 0..FrameCount-1 and (int)dir must be a valid
        /// row, or this throws.
        /// </summary>
        public int CellAt(Dir dir, int frame) => _cells[(int)dir, frame];
    }
}
