/*
 * Hands out sequential eight-digit lowercase hex names; Next increments first, so the first Next
 * returns "00000001".
 */
namespace OutlookAddIn.Entity
{
    public class Alias : IAlias
    {
        private int _aliasCounter;

        public string Next()
        {
            _aliasCounter++;
            return ToString();
        }

        public override string ToString()
        {
            return _aliasCounter.ToString("x8");
        }
    }
}
