/*
 * Self-checks for argument quoting, nickname and URL rules, catalog validation, launch arguments,
 * status packet parsing, redaction, download manifests and settings serialization. They run in
 * sequence through Check, which counts each assertion and throws at the first failure. A report is
 * written only if every check passes. Probe instead inspects the real installation: it requires a
 * detected game, preflights the local server's mods, then queries each remote Workshop mod through
 * a Steam session before writing its report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace Welnolio {
	public static class Tests {
		private static int checks;
		/// <summary>
		/// Failure throws, so Run never returns a failing code; the exception itself is the failure
		/// signal.
		/// </summary>
		private static void Check(bool good, string name) { checks++; if (!good) throw new Exception("Test failed: " + name); }
		/// <summary>
		/// Any exception type counts as a rejection, and the result still goes through Check so it
		/// adds to the count.
		/// </summary>
		private static void Reject(Action f, string name) {
			bool rejected = false;
			try { f(); } catch { rejected = true; }
			Check(rejected, name);
		}
		private static Catalog Sample() {
			return new Catalog { servers = new List<Server> { new Server { id="test", name="Test", host="127.0.0.1", port=2402, queryPort=2405, enabled=true,
				mods = new List<Mod> { new Mod { id="3823998848", name="PDA" } } } } };
		}
		public static int Run(string path) {
			Check(Data.Quote("Привет сталкер")=="\"Привет сталкер\"", "Cyrillic args");
			Check(Data.Quote("a\"b")=="\"a\\\"b\"", "embedded quote");
			// A trailing backslash must be doubled, or it would escape the closing quote on the
			// Windows command line.
			Check(Data.Quote("C:\\a\\")=="\"C:\\a\\\\\"", "trailing slash");
			Reject(()=>Data.Quote("a\nb"), "newline rejected");
			Data.ValidateNick("Меченый 21"); checks++;
			// The last entry is 33 characters long, so a nickname of that length must be refused.
			string[] badNicks = { "", "a\" -mod=evil", "a\r\nb", "x;y", new string('x',33) };
			foreach (string n in badNicks) Reject(()=>Data.ValidateNick(n), "bad nickname");
			Check(!Data.SafeWeb("file:///C:/Windows"), "file URL refused");
			Check(!Data.SafeWeb("javascript:alert(1)"), "JS URL refused");
			Check(!Data.SafeWeb("http://example.org"), "unencrypted remote URL refused");
			Check(Data.SafeWeb("http://127.0.0.1:24912/"), "local URL");
			Check(Data.SafeWeb("https://example.org/"), "HTTPS URL");
			Data.Validate(Sample(), false); checks++;
			Catalog bad = Sample(); bad.servers[0].mods[0].path = "C:\\private";
			Reject(()=>Data.Validate(bad, false), "public path refused");
			bad = Sample(); bad.servers[0].local = true;
			Reject(()=>Data.Validate(bad, false), "remote owner profile refused");
			bad = Sample(); bad.servers[0].mods.Add(bad.servers[0].mods[0]);
			Reject(()=>Data.Validate(bad, false), "duplicate mod refused");
			// The space and switch inside the host would otherwise smuggle an extra argument into
			// the launch line.
			bad = Sample(); bad.servers[0].host = "host -mod=evil";
			Reject(()=>Data.Validate(bad, false), "unsafe host refused");
			bad = Sample(); bad.servers[0].mods[0].files.Add(new ExpectedFile { name = "../other.pbo" });
			Reject(()=>Data.Validate(bad, false), "path traversal refused");
			Server s = Sample().servers[0];
			Settings prefs = new Settings { nickname = "Тестовый сталкер" };
			List<ModResult> rows = new List<ModResult> { new ModResult {
				Ready=true, Folder=@"C:\Steam Library\workshop\123", mod=s.mods[0] } };
			string args = Data.Arguments(s, prefs, rows, "");
			Check(args.Contains("DayZ_x64.exe") && args.Contains("-name=Тестовый сталкер")
				&& args.Contains("-connect=127.0.0.1:2402:2405") && !args.Contains("servermod"),
				"launch contract");
			rows[0].Ready=false; Reject(()=>Data.Arguments(s, prefs, rows, ""), "unready launch refused");
			rows[0].Ready=true; s.enabled=false; Reject(()=>Data.Arguments(s, prefs, rows, ""), "disabled server launch refused");

			// Built from header bytes, then four NUL-terminated UTF-8 strings, then trailing
			// bytes; Parse must read 7 of 60 players and carry through the ping of 22 it is given.
			byte[] packet = new byte[]{255,255,255,255,0x49,17}.Concat(System.Text.Encoding.UTF8.GetBytes("СЕРВЕР\0pripyat\0dayz\0DayZ\0"))
				.Concat(new byte[]{1,0,7,60,0}).ToArray();
			ServerStatus st = Query.Parse(packet, 22);
			Check(st.players==7 && st.maxPlayers==60 && st.name=="СЕРВЕР" && st.ping==22, "A2S Unicode and counts");
			Reject(()=>Query.Parse(new byte[]{255}, 0), "truncated packet refused");
			// Twelve bytes are the six header bytes plus half of the first name's UTF-8 bytes,
			// with no terminator reached.
			Reject(()=>Query.Parse(packet.Take(12).ToArray(), 0), "truncated strings refused");

			// Diagnostics are user facing; never let secrets or SteamIds leak.
			string redacted = Data.Redact("-password=hunter2 token=supersecret 76561190000000001");
			Check(!redacted.Contains("hunter2") && !redacted.Contains("supersecret") && !redacted.Contains("76561190000000001"), "diagnostic redaction");
			Check(Data.Unprotect(Data.Protect("test-password")) == "test-password", "DPAPI round trip");
			// A unique folder per run keeps parallel or leftover runs apart; the finally block
			// deletes it recursively.
			string fixture = Path.Combine(Path.GetTempPath(), "welnolio-launcher-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(fixture, "addons"));
			try {
				string file = Path.Combine(fixture, "addons", "sample.pbo");
				File.WriteAllText(file, "original");
				Mod downloaded = new Mod { files = new List<ExpectedFile> { new ExpectedFile { name = "sample.pbo", size = new FileInfo(file).Length, sha256 = Data.Hash(file) } } };
				Data.CheckFiles(downloaded, fixture); Check(Data.HasStrongManifest(downloaded), "strong download manifest");
				File.WriteAllText(file, "tampered");
				// Both strings are eight characters, so the size matches and only the SHA-256
				// comparison can catch the change.
				Reject(()=>Data.CheckFiles(downloaded, fixture), "same-size corruption refused");
				File.WriteAllText(file, "original");
				File.WriteAllText(Path.Combine(fixture, "addons", "extra.pbo"), "extra");
				// The expected file is intact again, so the failure comes only from the unlisted
				// extra addon.
				Reject(()=>Data.CheckFiles(downloaded, fixture), "unexpected addon refused");
				// With the hash cleared, size alone must not count as a strong manifest.
				downloaded.files[0].sha256=""; Check(!Data.HasStrongManifest(downloaded), "weak manifest cannot confirm callback-free download");
			} finally { Directory.Delete(fixture, true); }
			JavaScriptSerializer js = new JavaScriptSerializer();
			Settings old = js.Deserialize<Settings>("{\"nickname\":\"Test\",\"gamePath\":\"\",\"favorite\":\"\"}");
			// Old JSON without music fields must leave the initializer defaults in place, enabled
			// at 0.25.
			Check(old.musicEnabled && old.musicVolume == 0.25, "legacy prefs keep music defaults");
			Settings copy = js.Deserialize<Settings>(js.Serialize(new Settings { musicEnabled = false, musicVolume = 0.12 }));
			Check(!copy.musicEnabled && copy.musicVolume == 0.12, "mute and volume round trip");
			// NaN falls back to 0.25; values outside 0 to 1 are clamped to the nearest bound.
			Check(MenuMusic.SafeVolume(double.NaN)==0.25 && MenuMusic.SafeVolume(-2)==0 && MenuMusic.SafeVolume(5)==1, "volume bounds");
			checks += ModSyncTests.Run();
			Data.Write(path, new { result="PASS", checks=checks, version=Data.Version, externalWrites=false });
			return 0;
		}

		public static int Probe(string path, bool owner) {
			Catalog c = Data.LoadCatalog(owner);
			string game = Data.FindGame(); Data.CheckGame(game);
			Server local = c.servers.FirstOrDefault(x=>x.local);
			var result = new Dictionary<string,object>();
			result["game_detected"]=true; result["client_was_launched"]=false; result["workshop_mutations"]=false;
			if (local!=null) {
				List<ModResult> rows = Mods.Check(local, game, delegate{}, System.Threading.CancellationToken.None);
				result["local_mods"]=rows.Count; result["local_ready"]=rows.Count(x=>x.Ready);
				result["local_failures"]=rows.Where(x=>!x.Ready).Select(x=>new { name=x.Name, detail=x.Detail }).ToArray();
				// Throwing here skips the Steam section, and no report file is written.
				if (rows.Any(x=>!x.Ready)) throw new Exception("Local mod preflight failed");
				string launch = Data.Arguments(local, new Settings { nickname="WELNOLIO Launcher Test" }, rows, "");
				result["args_exclude_servermod"]=!launch.Contains("servermod");
				result["status"]=Query.Read(local);
			}
			using (Steam steam = new Steam(game)) {
				// First throws when the catalog holds no remote server.
				Server remote = c.servers.First(x=>!x.local);
				result["steam_api_connected"]=true;
				result["workshop"]=remote.mods.Select(m=>{ ModResult r=steam.Check(m); return new { name=r.Name, id=m.id, state=r.State, ready=r.Ready, detail=r.Detail }; }).ToArray();
			}
			Data.Write(path, result);
			return 0;
		}
	}
}
