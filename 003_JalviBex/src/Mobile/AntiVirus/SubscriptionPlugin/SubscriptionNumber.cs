using System.Text.RegularExpressions;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
  /// <summary>
  /// Helper class for handling subscription number
  /// </summary>
  public class SubscriptionNumber
  {
    /// <summary>
    /// Requires exactly 12 ASCII letters or digits; a null argument throws.
    /// </summary>
    public static bool IsValid(string subscriptionNumber)
    {
      //check length
      if (subscriptionNumber.Length != 12)
      {
        return false;
      }
      else
      {
        //check that subscription number contains only alphanumeric characters
        Regex regEx = new Regex("[^a-zA-Z0-9]");
        return !regEx.IsMatch(subscriptionNumber);
      }
    }


    /// <summary>
    /// Formats given subscription number
    /// </summary>
    /// <param name="subscriptionNumber">subscriptionNumber</param>
    /// <param name="addHyphens">Insert hyphen between sets of four characters</param>
    /// <returns></returns>
    public static string Format(string subscriptionNumber, bool addHyphens)
    {
      // Invalid input gives null, not an exception.
      if (!IsValid(subscriptionNumber)) return null;

      //replace letters O and Q --> zero, I --> one
      string formatted = subscriptionNumber.ToUpper().Replace('O', '0').Replace('Q', '0').Replace('I', '1');
      
      if (addHyphens)
      {
        // 12 characters are split 4-4-4: "ABCD1234EFGH" becomes "ABCD-1234-EFGH".
        formatted = formatted.Substring( 0, 4 ) + "-" + formatted.Substring( 4, 4 ) + "-" + formatted.Substring( 8, 4 );
      }

      return formatted;
    }

    //disallow construction
    private SubscriptionNumber()
    {
    }
	}
}
