/*
 * Outcome states a retest comparison can report, from no data to OK.
 */
namespace VeltaRex.RetestCompare
{
    public enum RetestState { NO_DATA, NO_VALID_PAIR, INSUFFICIENT_SAMPLE, ZERO_VARIANCE, OK }
}
