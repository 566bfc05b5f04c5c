namespace Dallerel.Helper.ZAbility
{
    /// <summary>
    /// The product's licence state. No licence can be had on this installation, so no feature is
    /// granted and nothing may make one so.
    /// </summary>
    public class AbilityHelper
    {
        public static AbilityHelper GetCurrentState()
        {
            return new AbilityHelper();
        }

        public bool HasFeature(int featureId)
        {
            return false;
        }
    }
}
