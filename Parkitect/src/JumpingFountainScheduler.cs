/*
 * Drives registered jumping fountains from one shared clock so that fountains placed on a grid
 * play coordinated jet patterns. Fountains register and unregister through the lazily created
 * singleton. Update counts 1.2-second ticks in the static fountainTick and, on each tick, hands
 * every visible fountain to the current pattern. Each pattern is a nested class that reads
 * fountainTick and the fountain's tile position to decide which play calls to make. Its start
 * method is called whenever it is chosen, so it can re-roll its own parameters, and a new pattern
 * is drawn at random from the list while fountainTick is a multiple of 6.
 */
using UnityEngine;
using System.Collections.Generic;


public class JumpingFountainScheduler : MonoBehaviour
{
    private static JumpingFountainScheduler __instance;
    public static JumpingFountainScheduler Instance
    {
        get
        {
            // The first access builds a new GameObject and adds this component. Unity runs Awake
            // during AddComponent, so the pattern list is filled and a pattern is started before
            // the instance is returned.
            if (__instance == null)
                __instance = new GameObject("JumpingFountainScheduler").AddComponent<JumpingFountainScheduler>();

            return __instance;
        }
    }

    /// <summary>
    /// Only fountains in this list receive pattern ticks. List.Remove deletes just the first
    /// matching entry, so a fountain added twice stays registered until it is removed a second
    /// time.
    /// </summary>
    private List<JumpingFountain> jumpingFountains = new List<JumpingFountain>();

    private List<FountainPattern> fountainPatterns = new List<FountainPattern>();

    private float time = 0f;

    /// <summary>
    /// Seconds per pattern step. Update subtracts this from time instead of resetting it, so
    /// leftover time carries into the next tick and the average rate stays at one tick per 1.2 s.
    /// </summary>
    private const float tickDuration = 1.2f;

    /// <summary>
    /// Static so the nested pattern classes can read it directly. It counts completed ticks and is
    /// the phase that every pattern keys on.
    /// </summary>
    private static int fountainTick = 0;

    private FountainPattern currentFountainPattern;

    public void addFountain(JumpingFountain fountain)
    {
        jumpingFountains.Add(fountain);
    }

    public void removeFountain(JumpingFountain fountain)
    {
        jumpingFountains.Remove(fountain);
    }

    private void Awake()
    {
        // Nine patterns are registered, and index 2 (PatternMoveZPair) plays first.
        fountainPatterns.Add(new PatternMoveZ());
        fountainPatterns.Add(new PatternMoveZReverse());
        fountainPatterns.Add(new PatternMoveZPair());

        fountainPatterns.Add(new PatternMoveX());
        fountainPatterns.Add(new PatternMoveXReverse());
        fountainPatterns.Add(new PatternMoveXPair());

        fountainPatterns.Add(new PatternCircle());
        fountainPatterns.Add(new PatternCircleReverse());
        fountainPatterns.Add(new PatternRandom());

        startPattern(fountainPatterns[2]);
    }

    /// <summary>
    /// start runs before the pattern becomes current, so its random parameters are set before its
    /// first tick.
    /// </summary>
    private void startPattern(FountainPattern pattern)
    {
        pattern.start();
        currentFountainPattern = pattern;
    }

    private void Update()
    {
        time += Time.deltaTime;
        if (time > tickDuration)
        {
            fountainTick++;
            time -= tickDuration;

            foreach (JumpingFountain fountain in jumpingFountains)
            {
                // Invisible fountains are skipped, but fountainTick still advances, so they rejoin
                // in phase when they are visible again.
                if (fountain.isVisible())
                {
                    currentFountainPattern.tick(fountain);
                }
            }
        }

        //every 6 ticks, pick another pattern
        if (fountainTick % 6 == 0)
        {
            // Random.Range with int bounds excludes the maximum, so any index from 0 to Count - 1
            // can be picked.
            startPattern(fountainPatterns[UnityEngine.Random.Range(0, fountainPatterns.Count)]);
        }
    }

    /// <summary>
    /// A pattern's start is called once each time it is selected, and then tick is called once per
    /// visible fountain on every tick.
    /// </summary>
    private interface FountainPattern
    {
        void start();

        void tick(JumpingFountain fountain);
    }

    private class PatternMoveZ : FountainPattern
    {
        private int repeatDistance;

        public void start()
        {
            // The int Range excludes 6, so the wave repeats every 2 to 5 tiles along z.
            repeatDistance = UnityEngine.Random.Range(2, 6);
        }

        public void tick(JumpingFountain fountain)
        {
            // Fires on tiles whose z matches the tick modulo repeatDistance. With repeatDistance
            // 3, tick 7 fires z = 1, 4, 7 and tick 8 fires z = 2, 5, 8, so the wave travels toward
            // +z.
            if (fountainTick % repeatDistance == (fountain.tilePosition.z) % repeatDistance)
            {
                fountain.play(0, 3);
                fountain.play(1, 2);
            }
        }
    }

    private class PatternMoveZReverse : FountainPattern
    {
        private int repeatDistance;

        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2, 6);
        }

        public void tick(JumpingFountain fountain)
        {
            // The phase is mirrored here. With repeatDistance 3, tick 7 fires z % 3 = 1, tick 8
            // fires z % 3 = 0 and tick 9 fires z % 3 = 2, so the wave travels toward -z, and the
            // play arguments are swapped relative to PatternMoveZ.
            if (fountainTick % repeatDistance == repeatDistance - 1 - (fountain.tilePosition.z) % repeatDistance)
            {
                fountain.play(3, 0);
                fountain.play(2, 1);
            }
        }
    }

    private class PatternMoveZPair : FountainPattern
    {
        private int repeatDistance;

        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2, 6);
        }

        /// <summary>
        /// Runs both waves at once with one shared repeatDistance. Where both conditions hold, for
        /// example repeatDistance 3 with z % 3 = 1 and tick % 3 = 1, the fountain gets all four
        /// play calls in the same tick.
        /// </summary>
        public void tick(JumpingFountain fountain)
        {
            if (fountainTick % repeatDistance == (fountain.tilePosition.z) % repeatDistance)
            {
                fountain.play(0, 3);
                fountain.play(1, 2);
            }

            if (fountainTick % repeatDistance == repeatDistance - 1 - (fountain.tilePosition.z) % repeatDistance)
            {
                fountain.play(3, 0);
                fountain.play(2, 1);
            }
        }
    }

    private class PatternMoveX : FountainPattern
    {
        private int repeatDistance;

        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2, 6);
        }

        /// <summary>
        /// Same wave as PatternMoveZ but along x, using the pipe pairs 0 to 1 and 3 to 2.
        /// </summary>
        public void tick(JumpingFountain fountain)
        {
            if (fountainTick % repeatDistance == (fountain.tilePosition.x) % repeatDistance)
            {
                fountain.play(0, 1);
                fountain.play(3, 2);
            }
        }
    }

    private class PatternMoveXReverse : FountainPattern
    {
        private int repeatDistance;

        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2, 6);
        }

        /// <summary>
        /// The x counterpart of PatternMoveZReverse, with the x wave's pipe pairs swapped.
        /// </summary>
        public void tick(JumpingFountain fountain)
        {
            if (fountainTick % repeatDistance == repeatDistance - 1 - (fountain.tilePosition.x) % repeatDistance)
            {
                fountain.play(1, 0);
                fountain.play(2, 3);
            }
        }
    }

    private class PatternMoveXPair : FountainPattern
    {
        private int repeatDistance;

        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2, 6);
        }

        /// <summary>
        /// The x counterpart of PatternMoveZPair.
        /// </summary>
        public void tick(JumpingFountain fountain)
        {
            if (fountainTick % repeatDistance == (fountain.tilePosition.x) % repeatDistance)
            {
                fountain.play(0, 1);
                fountain.play(3, 2);
            }

            if (fountainTick % repeatDistance == repeatDistance - 1 - (fountain.tilePosition.x) % repeatDistance)
            {
                fountain.play(1, 0);
                fountain.play(2, 3);
            }
        }
    }

    private class PatternCircle : FountainPattern
    {
        public void start()
        {
        }

        /// <summary>
        /// Ignores tile position, so all visible fountains step in sync. One play happens per tick,
        /// cycling 0 to 1, 1 to 2, 2 to 3 and 3 to 0 as fountainTick % 4 runs from 0 to 3.
        /// </summary>
        public void tick(JumpingFountain fountain)
        {
            if (fountainTick % 4 == 0)
            {
                fountain.play(0, 1);
            }
            else if (fountainTick % 4 == 1)
            {
                fountain.play(1, 2);
            }
            else if (fountainTick % 4 == 2)
            {
                fountain.play(2, 3);
            }
            else if (fountainTick % 4 == 3)
            {
                fountain.play(3, 0);
            }
        }
    }

    private class PatternCircleReverse : FountainPattern
    {
        public void start()
        {
        }

        /// <summary>
        /// The same cycle run the other way: 0 to 3, 3 to 2, 2 to 1, 1 to 0.
        /// </summary>
        public void tick(JumpingFountain fountain)
        {
            if (fountainTick % 4 == 0)
            {
                fountain.play(0, 3);
            }
            else if (fountainTick % 4 == 1)
            {
                fountain.play(3, 2);
            }
            else if (fountainTick % 4 == 2)
            {
                fountain.play(2, 1);
            }
            else if (fountainTick % 4 == 3)
            {
                fountain.play(1, 0);
            }
        }
    }

    private class PatternCircleFull : FountainPattern
    {
        public void start()
        {
        }

        public void tick(JumpingFountain fountain)
        {
            // Plays all four neighbouring pairs every tick, and fountainTick only rotates the call
            // order. For example, tick 5 gives start pipes 1, 2, 3, 0.
            for (int i = 0; i < 4; i++)
            {
                int startPipe = (i + fountainTick) % 4;
                int endPipe = (startPipe + 1) % 4;
                fountain.play(startPipe, endPipe);
            }
        }
    }

    private class PatternCircleFullReverse : FountainPattern
    {
        public void start()
        {
        }

        public void tick(JumpingFountain fountain)
        {
            for (int i = 0; i < 4; i++)
            {
                int startPipe = (i + fountainTick) % 4;
                // Adding 4 before % keeps the result non-negative, because C# % keeps the sign of
                // the left operand. Start pipe 0 therefore maps to end pipe 3.
                int endPipe = (startPipe - 1 + 4) % 4;
                fountain.play(startPipe, endPipe);
            }
        }
    }

    private class PatternRandom : FountainPattern
    {
        public void start()
        {
        }

        /// <summary>
        /// Each visible fountain draws its own pair, so fountains are not in sync under this
        /// pattern.
        /// </summary>
        public void tick(JumpingFountain fountain)
        {
            int startPipe = UnityEngine.Random.Range(0, 4);
            int endPipe = startPipe;
            // Range(0, 2) yields 0 or 1, a coin flip between the next pipe and the previous one.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                endPipe += 1;
            }
            else
            {
                endPipe -= 1;
            }

            // Wraps the ±1 step back into 0..3: 3 + 1 = 4 becomes 0, and 0 - 1 = -1 becomes 3.
            endPipe = (endPipe + 4) % 4;
            fountain.play(startPipe, endPipe);
        }
    }
}
