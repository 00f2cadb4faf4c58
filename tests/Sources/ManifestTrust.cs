namespace Welnolio {
	/// <summary>
	/// Tests-only stand-in for src/ManifestTrust.cs: the same members under the same key ids, but
	/// holding the public halves of the test keys in tests/keys, so the tests can sign their own
	/// catalogs and releases. The product build keeps the maker's keys.
	/// </summary>
	public static class ManifestTrust {
		public const string KeyId = "welnolio-launcher-20261106";
		public const string Modulus = "w85iX058SC7d+KP6imgAMKubWukgIQX4+aJI3htkqwtPwwqFFA0sAw551R2LpADioie2CxRhTX6MEBLq3vVIpIW+IFn+KKHN1/Gn4seyPIcH4wWbmp57iG9SLnV547BJlsvttObZgfT5pMhNeQlggERbJ6bQllqoWCDZLQEVkja8+30PzEuoYIo4OFzjsEXdzX+OCAAXVginENWB+2gGyvbI9N12hE8LXk38Xk/OHRozIN1gKaOJbhc6AMSF6/+S1BdBw3b2wWTjMo7GiocPIjW17tkNg8EAaoFL0CH1PR10dwvOTjz+QO6VNTOD10zWhojzzANtTArjFyHfhc6uUOnnl/QiZ/I1cGETFyGsclGE45qac31Q0PjEDJfttgQ3ITB6DM4a7s/PJ34oeROCFNDNASbWaKN8bxRTxNWilblFXK7BlT5xrLnjlUG2sRzl7yfWtmFi/kRNwwGFOiZ/Dd+JHXhl3tWn7F1U9NwDfYz7ey0in49xSBzizL73u9BX";
		public const string Exponent = "AQAB";
		public const string CatalogKeyId = "welnolio-catalog-20261130";
		public const string CatalogModulus = "rqm6Bop3IgxUid2FUkSV6PBRGUoXYFsAazEsNoB96YcvCNrW/VSVfQ/FHTVP0azus3VxmnQnqGoNEm7tDtjjedrKjS5YqtbCMRSraYDpGQbofdVITaPYZVH8jmS3JlEm9djUuEBgbSwkXG408YH19rwUK6naXGlJGUKalDcrr/NP0vEv5yXtNL6jG+K4PPxtQR17SqHK3tEPI1AYaJypYRDnl66YzYzH3pJj+p7/MjKQsBqfA0X5JlYeVHKkT8lS4vIIbB6nmaNoEdX5O6xkCt+StQih+htNAzgB60nJJCusD2v4N9fN0to6xdvmfT6jtbC8sAMctPOv5+ISaWyn9nmpt47itMcv2MZSX1+rY5zwi75k3O+MBZGOD0oo5/G7Mpe3JtQPR6lQAULWOOsR0qAIupgNW1YGXn6d5AEQrnwHs4ohX2VBCjDriAkeD9+d0SAWvFPOsyu1DnKHqakNdz+MHcLkHeASTPMXloJ1w6aeovdgT5G0xNIi7SmWIUUT";
		public const string CatalogExponent = "AQAB";
		public const long MinimumSequence = 1793923200L;
	}
}
