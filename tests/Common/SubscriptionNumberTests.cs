/*
 * Checks that subscription numbers are validated, uppercased with the lookalike letters mapped to
 * digits, and optionally grouped four-four-four with dashes.
 */
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using Xunit;

public class SubscriptionNumberTests
{
	[Fact]
	public void FormatUppercasesMapsLookalikesAndGroupsFourFourFour()
	{
		Assert.True( SubscriptionNumber.IsValid( "abcdoqi12345" ) );
		// Here o and q each become 0 and i becomes 1, so "abcdoqi12345" gives ABCD, 0011 and 2345.
		Assert.Equal( "ABCD-0011-2345", SubscriptionNumber.Format( "abcdoqi12345", true ) );
		Assert.Equal( "ABCD00112345", SubscriptionNumber.Format( "abcdoqi12345", false ) );
	}

	[Theory]
	[InlineData( "ABCD12345" )]
	[InlineData( "ABCD-1234-EF" )]
	public void InvalidNumberIsRejectedAndFormatsToNull( string number )
	{
		// Both inputs have fewer than twelve characters once dashes are left out. Both fail
		// validation and format to null.
		Assert.False( SubscriptionNumber.IsValid( number ) );
		Assert.Null( SubscriptionNumber.Format( number, true ) );
	}
}
