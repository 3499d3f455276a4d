namespace CombatFlow.Core
{
    // Counts one max-combo swing's hits, so a swing of two hits (the axes') moves the run on at
    // its second. The count resets when the attack instance or the fired clip changes, so an
    // aborted run or a re-levelled attack cannot inherit a stale count.
    public sealed class SwingHitCounter
    {
        int _instance;
        string _clip;
        int _count;

        // The hit just applied is `count`: 1 on the first call for a (instance, clip).
        public int Register(int instanceId, string clip)
        {
            // A zero count means freshly reset, so the stored instance and clip are overwritten
            // even when they happen to match.
            if (_count == 0 || instanceId != _instance || clip != _clip)
            {
                _instance = instanceId;
                _clip = clip;
                _count = 0;
            }
            return ++_count;
        }

        public void Reset()
        {
            _count = 0;
            _clip = null;
            _instance = 0;
        }
    }
}
