namespace Sellano.Codec
{
    /// <summary>
    /// Keeps running sums of lost and sent packets; Current is the lost share of all sent packets in percent
    /// </summary>
    public class RatioOfSums
    {
        private long _sumLost;
        private long _sumSent;

        /// <summary>
        /// The sums are long, so many int updates do not overflow them.
        /// </summary>
        public void UpdateSums(int lost, int sent)
        {
            _sumLost += lost;
            _sumSent += sent;
        }

        public double Current
        {
            // With nothing sent the ratio is 0, not NaN; e.g. 3 lost of 200 sent gives 1.5.
            get { return _sumSent == 0 ? 0.0 : 100.0 * _sumLost / _sumSent; }
        }
    }
}
