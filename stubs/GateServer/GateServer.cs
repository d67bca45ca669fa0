// Stand-in for the game's servers (not rebuilt), on 127.0.0.1: the HTTP gate (review, login and
// server lists, get_server with role creation), the notice, the CDN (Md5Config built from the files
// under data/cdn/<platform>/), and a TCP server whose connections start with a protocol line: game
// frames are answered with the same mid/aid, chat frames go to every chat connection.
// Zones, roles, notice and versions come from data/gate.json; roles created are kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

public class GateServer : IDisposable
{
	const byte NET_ENCRYPT_VALUE = 82;

	public readonly int httpPort;
	public readonly int tcpPort;
	readonly string dataPath;
	readonly JsonObject data;
	readonly List<JsonObject> roles;
	readonly List<NetworkStream> chatStreams = new List<NetworkStream>();
	HttpListener http;
	TcpListener tcp;

	public GateServer(string dataPath, int httpPort, int tcpPort)
	{
		this.dataPath = dataPath;
		this.httpPort = httpPort;
		this.tcpPort = tcpPort;
		data = JsonNode.Parse(File.ReadAllText(Path.Combine(dataPath, "gate.json"))).AsObject();
		roles = data["Roles"].AsArray().Select(r => r.AsObject()).ToList();
	}

	public void Start()
	{
		http = new HttpListener();
		http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
		http.Start();
		tcp = new TcpListener(IPAddress.Loopback, tcpPort);
		tcp.Start();
		Task.Run(() => Serve(http.GetContextAsync, Answer));
		Task.Run(() => Serve(tcp.AcceptTcpClientAsync, Talk));
	}

	public void Dispose()
	{
		http.Close();
		tcp.Stop();
	}

	// Accepts until the listener is closed; each accepted one is handled on its own task.
	static async Task Serve<T>(Func<Task<T>> accept, Action<T> handle)
	{
		while (true)
		{
			T accepted;
			try
			{
				accepted = await accept();
			}
			catch (Exception)
			{
				return;
			}
			_ = Task.Run(() => handle(accepted));
		}
	}

	void Answer(HttpListenerContext context)
	{
		string path = context.Request.Url.AbsolutePath;
		NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
		int status = 200;
		byte[] body;
		lock (roles)
		{
			switch (path)
			{
				case "/api/check_review":
					body = Encoding.UTF8.GetBytes("0");
					break;
				case "/api/login_melvofen":
					body = Json(ServerLists(form["uid"]));
					break;
				case "/api/load_server_list":
					body = SignIs(form["sign"], form["uid"], form["channel"], (string)data["GateSign"], form["version"]) ? Json(ServerLists(form["uid"])) : null;
					break;
				case "/api/get_server":
					body = SignIs(form["sign"], form["zoneid"], form["userid"], form["sex"] ?? string.Empty, form["channel"], (string)data["GateSign"],
						form["version"], form["time"], form["devtype"]) ? Json(GetServer(form)) : null;
					break;
				case "/notice":
					body = Json(data["Notice"]);
					break;
				default:
					body = Cdn(path);
					break;
			}
		}
		if (body == null)
		{
			status = path.StartsWith("/api/") ? 403 : 404;
			body = Encoding.UTF8.GetBytes(status == 403 ? "bad sign" : "not found");
		}
		context.Response.StatusCode = status;
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	static byte[] Json(JsonNode node)
	{
		return Encoding.UTF8.GetBytes(node.ToJsonString());
	}

	static bool SignIs(string sign, params string[] parts)
	{
		string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(string.Join("_", parts)))).ToLowerInvariant();
		return sign == hash;
	}

	//Zlist: id, name, state of every zone; Plist: zone, role name of the user's roles, newest first
	JsonObject ServerLists(string uid)
	{
		JsonArray zones = new JsonArray();
		foreach (JsonNode zone in data["Zones"].AsArray())
		{
			zones.Add((int)zone["Id"]);
			zones.Add((string)zone["Name"]);
			zones.Add((int)zone["State"]);
		}
		JsonArray played = new JsonArray();
		foreach (JsonObject role in roles.Where(r => (string)r["Uid"] == uid).Reverse())
		{
			played.Add((int)role["Zone"]);
			played.Add((string)role["Name"]);
		}
		return new JsonObject { ["Zlist"] = zones, ["Plist"] = played };
	}

	JsonObject GetServer(NameValueCollection form)
	{
		int zoneId = int.Parse(form["zoneid"]);
		JsonNode zone = data["Zones"].AsArray().FirstOrDefault(z => (int)z["Id"] == zoneId);
		if (zone == null)
		{
			return new JsonObject { ["Result"] = 2 };
		}
		if (zone["Notice"] != null)
		{
			return new JsonObject { ["Result"] = 1, ["Notice"] = (string)zone["Notice"], ["UpdateURL"] = (string)zone["UpdateURL"] };
		}
		string name = form["name"];
		if (name != null)
		{
			if (roles.Any(r => (int)r["Zone"] == zoneId && (string)r["Name"] == name))
			{
				return new JsonObject { ["Result"] = 10 };
			}
			roles.Add(new JsonObject { ["Uid"] = form["userid"], ["Zone"] = zoneId, ["Name"] = name, ["Sex"] = int.Parse(form["sex"]) });
		}
		return new JsonObject
		{
			["Result"] = 0,
			["Ver"] = (string)data["Ver"],
			["Gs"] = (string)data["Gs"],
			["Cs"] = (string)data["Cs"],
			["IP"] = "127.0.0.1",
			["Cdn"] = "http://127.0.0.1:" + httpPort + "/cdn/",
			["CdnVer"] = (string)data["CdnVer"]
		};
	}

	// /cdn/<Ver>/Md5Config<platform>.txt or /cdn/<Ver>/<platform>/<file>
	byte[] Cdn(string path)
	{
		string prefix = "/cdn/" + (string)data["Ver"] + "/";
		if (!path.StartsWith(prefix))
		{
			return null;
		}
		string rest = Uri.UnescapeDataString(path.Substring(prefix.Length));
		string root = Path.GetFullPath(Path.Combine(dataPath, "cdn")) + Path.DirectorySeparatorChar;
		if (rest.StartsWith("Md5Config") && rest.EndsWith(".txt"))
		{
			string folder = Path.Combine(root, rest.Substring("Md5Config".Length, rest.Length - "Md5Config".Length - ".txt".Length));
			if (!Directory.Exists(folder))
			{
				return null;
			}
			JsonObject config = new JsonObject();
			foreach (string file in Directory.GetFiles(folder, "*.unity3d", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
			{
				byte[] bytes = File.ReadAllBytes(file);
				string key = Path.GetRelativePath(folder, file).Replace('\\', '/');
				config[key.Substring(0, key.Length - ".unity3d".Length)] = new JsonArray(Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(), bytes.Length);
			}
			config["Info"] = (string)data["Info"];
			return Json(config);
		}
		string full = Path.GetFullPath(Path.Combine(root, rest));
		return full.StartsWith(root) && File.Exists(full) ? File.ReadAllBytes(full) : null;
	}

	void Talk(TcpClient client)
	{
		NetworkStream stream = client.GetStream();
		bool isChat = false;
		try
		{
			isChat = ReadLine(stream) == (string)data["Cs"];
			if (isChat)
			{
				lock (chatStreams)
				{
					chatStreams.Add(stream);
				}
			}
			byte[] frame;
			while ((frame = ReadFrame(stream)) != null)
			{
				if (isChat)
				{
					lock (chatStreams)
					{
						foreach (NetworkStream chat in chatStreams)
						{
							chat.Write(frame, 0, frame.Length);
						}
					}
				}
				else
				{
					string request = Encoding.UTF8.GetString(Xor(frame.Skip(4).ToArray()));
					JsonObject reply = new JsonObject { ["Result"] = 0, ["Request"] = request };
					byte[] replyBytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
					byte[] answer = new byte[] { (byte)((replyBytes.Length + 2) >> 8), (byte)((replyBytes.Length + 2) & 0xff), frame[2], frame[3] }.Concat(Xor(replyBytes)).ToArray();
					stream.Write(answer, 0, answer.Length);
				}
			}
		}
		catch (Exception)
		{
		}
		lock (chatStreams)
		{
			chatStreams.Remove(stream);
		}
		client.Close();
	}

	static string ReadLine(Stream stream)
	{
		List<byte> line = new List<byte>();
		int b;
		while ((b = stream.ReadByte()) >= 0 && b != '\n')
		{
			line.Add((byte)b);
		}
		return Encoding.UTF8.GetString(line.ToArray());
	}

	//a whole frame: 2 length bytes, then that many bytes (mid, aid, body)
	static byte[] ReadFrame(Stream stream)
	{
		byte[] head = new byte[2];
		if (!ReadAll(stream, head, 0, 2))
		{
			return null;
		}
		byte[] frame = new byte[2 + (head[0] << 8) + head[1]];
		head.CopyTo(frame, 0);
		return ReadAll(stream, frame, 2, frame.Length - 2) ? frame : null;
	}

	static bool ReadAll(Stream stream, byte[] buffer, int offset, int count)
	{
		while (count > 0)
		{
			int n = stream.Read(buffer, offset, count);
			if (n <= 0)
			{
				return false;
			}
			offset += n;
			count -= n;
		}
		return true;
	}

	static byte[] Xor(byte[] bytes)
	{
		return bytes.Select(b => (byte)(b ^ NET_ENCRYPT_VALUE)).ToArray();
	}
}
