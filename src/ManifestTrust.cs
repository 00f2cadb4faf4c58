/*
 * Holds public-key material as constants: one launcher key and one catalog key, each given as an
 * identifier with encoded modulus and exponent strings, plus a minimum sequence value. Every
 * member is a compile-time constant, so callers read them directly with no setup or call order.
 */
namespace Welnolio {
	/// <summary>Public key embedded in the launcher; the private key must never live here.</summary>
	public static class ManifestTrust {
		/// <summary>
		/// Being const, this identifier and the strings after it are copied into each referencing
		/// assembly at compile time, so changing them means rebuilding those assemblies.
		/// </summary>
		public const string KeyId = "welnolio-launcher-20261106";
		public const string Modulus = "nv+RFqcLoG7nL9N3eY/+dNmTUC5MJPL4MDkQz1XAuDjEpLWy6jklLwrfU18dDpY6qwGv+Pzk+Axf8kl+VQ4CcPCnMTpq2PhWiv/MBM++l+R3Rn/gG6xgW4zdCWggInscB3EwMlyZqNwduBkcL5ZMLcsdOTageFeh2BfYa3yGdnX64KSXa/sWtWqnSvdjI7iwjHKJl4nJHEGA0PycSuCUfLGgQRK2Iv21e1BA6g8ZQdYu2U/TpmaBLN+pZBg1oTXY/UUMCmuU3roLJT+zIrFOSR/R1fedtsgB4C2ZxtRPHl+GkC7ad6oB+6diVRCzuV+pjDqyKUI27wVTfXt/Ggzv/WwMyZbw96RFdXSUfHrUePFoU2HwbbaBgGZkVrEN4pQ7TXAEukLxhqI0qFAp7auqbtGlPU+YBNodHPP/FrOF7/n6DvHrJ1kQaSHgROx3h5pIn84JmTCJh2T1eRc0qM31rqFkTt6aW602lrpqawS8puENOiKJASPcHwDhsAx0dW8R";
		public const string Exponent = "AQAB";
		/// <summary>
		/// The catalog key is kept apart from the launcher key above.
		/// </summary>
		public const string CatalogKeyId = "welnolio-catalog-20261130";
		public const string CatalogModulus = "rdhVusUH0vsXit4Sxf5JxUuxkxjnSsYUbTZW3uPQJ2+yl/5HjwtwygCU1QAYdDiUz/s5qcM27SieghAdj+1xtlgn0UTQqA9qVKb/zwLdKxXV7OPxiHRCvcRlsWB5z2fOn/JbqKV5bNaOsGQos3+2kRWjBc/+KDqFJ57IRn9yn2mptLeyvHGOHSUfN6Ce7yb6j+qB9s8jvpL8lBlb67YfiBa/hQm9ZmFSxZWtGG5bnQtcdn8D4p74TlVKwdpEH5VQ+FEv15cW+MdBvjWhUzYgXRbzdChIeOkfYsExoVRb9pfPj3UINfB4F56y5oVThInaQwTjw2iURW+hcvFcP/zWNNT5X9QTSgcRu+/VeNsT9FG3D+M+XFlqS88pg2yfAMRYXHFPqPu+gREfK3qMa+BLdFnWIXBpQbHv1WFs0ubHQGXVkXKAXq0gavqJ2LLtkXQ6DSYN8vjbnAkILpFzhFMXX5z7CywaabyvT6nMQVlTjDuXPTHUIoevnNGu6KHd2PYn";
		public const string CatalogExponent = "AQAB";
		/// <summary>
		/// The minimum sequence is a long, as its suffix shows.
		/// </summary>
		public const long MinimumSequence = 1793923200L;
	}
}
