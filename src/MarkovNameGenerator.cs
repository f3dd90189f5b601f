using System;
using System.Collections.Generic;
using System.Text;

// names for unique items: letters chained by which letters follow each pair in the sample names
public static class MarkovNameGenerator {
	private static readonly string[] samples = {
		"aurora", "nebula", "zenith", "corvus", "vesper", "orion", "kestrel", "talon",
		"ember", "solace", "quasar", "lyra", "draco", "helix", "nova", "tempest"
	};
	private static Dictionary<string, List<char>> chains;
	private static Random random = new Random();

	public static string Name {
		get {
			lock (samples) {
				if (chains == null) {
					chains = new Dictionary<string, List<char>>();
					foreach (string sample in samples) {
						string s = "__" + sample + "$";
						for (int i = 2; i < s.Length; i++) {
							string key = s.Substring(i - 2, 2);
							if (!chains.ContainsKey(key)) chains[key] = new List<char>();
							chains[key].Add(s[i]);
						}
					}
				}
				StringBuilder name = new StringBuilder("__");
				while (name.Length < 12) {
					List<char> next = chains[name.ToString(name.Length - 2, 2)];
					char c = next[random.Next(next.Count)];
					if (c == '$') break;
					name.Append(c);
				}
				name.Remove(0, 2);
				name[0] = char.ToUpper(name[0]);
				return name.ToString();
			}
		}
	}
}
