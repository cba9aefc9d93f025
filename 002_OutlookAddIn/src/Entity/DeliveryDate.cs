/*
 * Moves a mail item's deferred delivery time forward and back by ten years, and records in a
 * custom property the tick value it set, so Advance changes a given time only once and Revert
 * knows how to undo it. SetEmail must be called first, because both methods read the email's
 * MailItem and Properties. A tag starting with the UNSET prefix marks a mail that had no deferral
 * before Advance, so Revert clears the time instead of subtracting years. Exceptions are logged as
 * warnings, never thrown to the caller.
 */
using System;

namespace OutlookAddIn.Entity
{
    public class DeliveryDate : IDeliveryDate
    {
        /// <summary>
        /// Both methods treat this value as "no deferred delivery time set", and Revert writes it
        /// back to clear a deferral that Advance created.
        /// </summary>
        private readonly DateTime NULL_TIME = new DateTime(4501, 1, 1, 0, 0, 0);
        private const int DEFERRED_DELIVERY_YEARS = 10;
        private const string UNSET_PREFIX = "UNSET";

        private IEmail _email;

        public void SetEmail(IEmail pEmail)
        {
            _email = pEmail;
        }

        public void Advance()
        {
            try
            {
                var lCurrentDeferredDeliveryTime = _email.MailItem.DeferredDeliveryTime;

                var lDeferredDeliveryTag = _email.Properties.GetPropertyValue(Properties.DeferredDeliveryTag);

                if (!string.IsNullOrEmpty(lDeferredDeliveryTag))
                {
                    // The prefix is stripped so that both tag forms compare as bare ticks, e.g.
                    // "UNSET123" becomes "123".
                    lDeferredDeliveryTag = lDeferredDeliveryTag.Replace(UNSET_PREFIX, string.Empty);
                }

                if (!string.IsNullOrEmpty(lDeferredDeliveryTag))
                {
                    // A tag equal to the current ticks means Advance already set this exact time,
                    // so a second call leaves the date alone.
                    if (lDeferredDeliveryTag.Equals(lCurrentDeferredDeliveryTime.Ticks.ToString()))
                    {
                        // This email was already processed, do not to advance the date more than once
                        return;
                    }
                }

                if (lCurrentDeferredDeliveryTime.Equals(NULL_TIME))
                {
                    // When no deferral exists, the time becomes now plus ten years less one
                    // minute, and the tag gets the UNSET prefix so Revert restores the no-date
                    // value.
                    _email.MailItem.DeferredDeliveryTime = DateTime.Now.AddYears(DEFERRED_DELIVERY_YEARS).AddMinutes(-1);
                    lDeferredDeliveryTag = string.Format(
                        "{0}{1}", UNSET_PREFIX, _email.MailItem.DeferredDeliveryTime.Ticks.ToString());
                }
                else
                {
                    // For an existing deferral, the year moves forward by ten, so year Y becomes
                    // Y+10, and the tag stores the new ticks without a prefix.
                    _email.MailItem.DeferredDeliveryTime = lCurrentDeferredDeliveryTime.AddYears(DEFERRED_DELIVERY_YEARS);
                    lDeferredDeliveryTag = _email.MailItem.DeferredDeliveryTime.Ticks.ToString();
                }

                _email.Properties.CreateProperty(Properties.DeferredDeliveryTag, lDeferredDeliveryTag);
                Log.Logger.Log.Debug(string.Format("Advancing deferred delivery date - current {0}, new {1}", lCurrentDeferredDeliveryTime.ToString(), _email.MailItem.DeferredDeliveryTime.ToString()));
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Warn("Advancing deferred delivery date", ex);
            }
        }

        public void Revert()
        {
            try
            {
                var lCurrentDeferredDeliveryTime = _email.MailItem.DeferredDeliveryTime;

                // A mail without a deferred time has nothing to undo, and its tag is left in
                // place.
                if (lCurrentDeferredDeliveryTime.Equals(NULL_TIME))
                {
                    return;
                }

                var lDeferredDeliveryTag = _email.Properties.GetPropertyValue(Properties.DeferredDeliveryTag);

                // An UNSET tag clears the time; any other tag, including a missing one, moves the
                // time back by ten years.
                if (!string.IsNullOrEmpty(lDeferredDeliveryTag) && lDeferredDeliveryTag.StartsWith(UNSET_PREFIX))
                {
                    _email.MailItem.DeferredDeliveryTime = NULL_TIME;
                }
                else
                {
                    _email.MailItem.DeferredDeliveryTime = lCurrentDeferredDeliveryTime.AddYears(-1 * DEFERRED_DELIVERY_YEARS);
                }

                // Removing the tag lets a later Advance move the date again.
                _email.Properties.RemoveProperty(Properties.DeferredDeliveryTag);
                Log.Logger.Log.Debug(string.Format("Reverting deferred delivery date - current {0}, new {1}", lCurrentDeferredDeliveryTime, _email.MailItem.DeferredDeliveryTime.ToString()));
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Warn("Reverting deferred delivery date", ex);
            }
        }
    }
}
