/*
 * An immutable record of one licensable feature. The constructor sets its key, description, add-on
 * flag, count and application type once, and the private setters keep them fixed.
 */
namespace Sellano.Common
{
    /// <summary>
    /// A feature that can be licensed for a Sellano application
    /// </summary>
    public class SellanoAvailableFeature
    {
        public SellanoAvailableFeature(string key, string description, bool isAddOn, int count, SellanoApplicationType applicationType)
        {
            Key = key;
            Description = description;
            IsAddOn = isAddOn;
            Count = count;
            SellanoApplicationType = applicationType;
        }

        public string Key { get; private set; }

        public string Description { get; private set; }

        public bool IsAddOn { get; private set; }

        public int Count { get; private set; }

        public SellanoApplicationType SellanoApplicationType { get; private set; }
    }
}
