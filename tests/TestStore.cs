namespace Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// Writes an Outlook Express store: Folders.dbx with "Local Folders" and its child "Inbox", and Inbox.dbx with two mails
	/// </summary>
	static class TestStore
	{
		/// <summary>
		/// Longer than a block of 0x200 bytes, so that the block chain is followed
		/// </summary>
		public static readonly string Plain = "From: Alice Smith <alice@example.com>\r\nTo: bob@example.com\r\nSubject: Hello\r\n"
			+ "Message-ID: <1@example.com>\r\n\r\n" + string.Concat(Enumerable.Repeat("A line of the plain mail.\r\n", 30));

		public static readonly string Multipart = "From: Carol <carol@example.com>\r\nTo: Dave <dave@example.com>, Erin <erin@example.com>\r\n"
			+ "Cc: Frank <frank@example.com>\r\nBcc: Gina <gina@example.com>\r\nSubject: =?UTF-8?B?UmVwb3J0?=\r\n"
			+ "Newsgroups: alt.test\r\nMessage-ID: <2@example.com>\r\nMIME-Version: 1.0\r\n"
			+ "Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nSee the file.\r\n"
			+ "--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"../data.bin\"\r\n"
			+ "Content-Transfer-Encoding: base64\r\n\r\nAAECAwQ=\r\n--b--\r\n";

		public static readonly DateTime Created = new DateTime(2004, 5, 6, 7, 8, 9, DateTimeKind.Utc);

		public static readonly DateTime Received = Created.AddHours(1);

		/// <summary>
		/// Writes the store into a new folder
		/// </summary>
		/// <returns>The path of its Folders.dbx</returns>
		public static string Build()
		{
			string dir = Directory.CreateTempSubdirectory("oestore").FullName;
			List<byte> folders = Header(0xC6), inbox = Header(0xC5);
			Tree(folders, Item(folders, (0x00, 1), (0x01, 0), (0x02, Text("Local Folders"))),
				Item(folders, (0x00, 2), (0x01, 1), (0x02, Text("Inbox")), (0x03, Text("Inbox.dbx"))));
			Tree(inbox, Mail(inbox, Plain), Mail(inbox, Multipart));
			File.WriteAllBytes(Path.Combine(dir, "Inbox.dbx"), inbox.ToArray());
			File.WriteAllBytes(Path.Combine(dir, "Folders.dbx"), folders.ToArray());
			return Path.Combine(dir, "Folders.dbx");
		}

		static List<byte> Header(byte kind)
		{
			// Items are appended after this zero-filled header, so every offset they hold is a
			// file position.
			List<byte> file = new List<byte>(new byte[0x24BC]);
			Set(file, 0, unchecked((int)0xFE12ADCF));
			file[4] = kind;
			return file;
		}

		static byte[] Text(string text)
		{
			return Encoding.ASCII.GetBytes(text + "\0");
		}

		static void Set(List<byte> file, int at, int value)
		{
			for (int i = 0; i < 4; i++)
			{
				file[at + i] = (byte)(value >> (8 * i));
			}
		}

		static int Add(List<byte> file, params int[] words)
		{
			int at = file.Count;
			foreach (int word in words)
			{
				// BitConverter follows the machine's byte order while Set always writes
				// little-endian, so the two agree only on little-endian machines.
				file.AddRange(BitConverter.GetBytes(word));
			}
			return at;
		}

		/// <summary>
		/// Writes an indexed item; an int value is stored directly, a byte[] one in the item's data
		/// </summary>
		static int Item(List<byte> file, params (int id, object value)[] entries)
		{
			List<byte> data = new List<byte>();
			// The first two words are filled in below, once the offset and the data length are
			// known; the entry count sits above bit 16.
			int item = Add(file, 0, 0, entries.Length << 16);
			foreach ((int id, object value) in entries)
			{
				// An int value goes into the entry above the 0x80 flag, a byte[] one as its offset
				// in the data; (0x00, 2) gives 0x280, and "Inbox.dbx" after the 6 bytes of "Inbox"
				// gives 0x603.
				Add(file, value is byte[] ? id | data.Count << 8 : id | 0x80 | (int)value << 8);
				data.AddRange(value as byte[] ?? new byte[0]);
			}
			file.AddRange(data);
			Set(file, item, item);
			Set(file, item + 4, data.Count);
			return item;
		}

		/// <summary>
		/// Writes the text as a chain of blocks of 0x200 bytes, and an item that points to it
		/// </summary>
		static int Mail(List<byte> file, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			// An empty text writes no block and leaves the item pointing at 0.
			int first = 0;
			// Each block is four words, namely its own offset, 0x200, the used count and the next
			// block's offset, followed by the bytes; the last block keeps 0 as next. Plain's 917
			// bytes give blocks of 512 and 405.
			for (int at = 0, last = 0; at < bytes.Length; at += 0x200)
			{
				int count = Math.Min(0x200, bytes.Length - at);
				int block = Add(file, 0, 0x200, count, 0);
				Set(file, block, block);
				file.AddRange(bytes.Skip(at).Take(count));
				if (at == 0)
				{
					first = block;
				}
				else
				{
					Set(file, last + 12, block);
				}
				last = block;
			}
			return Item(file, (0x02, BitConverter.GetBytes(Created.ToFileTimeUtc())), (0x04, first),
				(0x12, BitConverter.GetBytes(Received.ToFileTimeUtc())));
		}

		/// <summary>
		/// Writes the tree: the first item in the root's child node, the others in the root's entries
		/// </summary>
		static void Tree(List<byte> file, params int[] items)
		{
			int child = Node(file, 0, items.Take(1));
			Set(file, 0xE4, Node(file, child, items.Skip(1)));
			Set(file, 0xC4, items.Length);
		}

		static int Node(List<byte> file, int child, IEnumerable<int> items)
		{
			// Six header words with the child node's offset and the entry count above bit 8, then
			// three words per item starting with its offset.
			int node = Add(file, 0, 0, child, 0, items.Count() << 8, 0);
			foreach (int item in items)
			{
				Add(file, item, 0, 0);
			}
			Set(file, node, node);
			return node;
		}
	}
}
