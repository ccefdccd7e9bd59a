/*
 * Builds a random ten-character id from a fixed alphabet using a cryptographic generator.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace RecordIt
{
	class Uuid
	{
		public string id = "";
		public Uuid ()
		{
			int length = 10;
			int from = 0;
			int to = 60;
			string haystack = "0123456789abcdefhijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
			using (RandomNumberGenerator random = RandomNumberGenerator.Create ())
			{
				for (int i = 0; i < length; i++)
				{
					int idx = from + NextIndex (random, to - from);
					id = id + haystack[idx];
				}
			}
		}

		private static int NextIndex (RandomNumberGenerator rng, int range)
		{
			byte[] b = new byte[1];
			// Bytes at or above limit are redrawn so every index is equally likely; for range 60,
			// limit is 240.
			int limit = 256 - (256 % range);
			do {
				rng.GetBytes (b);
			} while (b[0] >= limit);
			return b[0] % range;
		}
	}
}
