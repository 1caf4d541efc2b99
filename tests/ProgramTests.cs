/*
 * Runs OEView.Program.Main in-process on the store from TestStore.Build, and checks its exit code
 * and printed text for listing, showing a mail, and errors.
 */
namespace Tests
{
	using System;
	using System.IO;
	using Xunit;

	public class ProgramTests
	{
		static readonly string Mailbox = TestStore.Build();

		/// <summary>
		/// Runs OEView's Main and returns its exit code and what it printed
		/// </summary>
		static (int, string) Run(params string[] args)
		{
			StringWriter output = new StringWriter();
			// Sending both streams to one writer puts error messages in the returned text. The
			// redirect stays in place after the call.
			Console.SetOut(output);
			Console.SetError(output);
			int code = OEView.Program.Main(args);
			return (code, output.ToString());
		}

		[Fact]
		public void ListsTheMailbox()
		{
			(int code, string output) = Run(Mailbox);
			Assert.Equal(0, code);
			Assert.Contains("Local Folders/Inbox\t2 mails", output);
			Assert.Contains("Alice Smith <alice@example.com>\tHello", output);
			Assert.Contains("Report\t[attach]", output);
		}

		[Fact]
		public void ShowsAMailAndSavesItsAttachments()
		{
			string current = Directory.GetCurrentDirectory();
			// ShowMail writes attachments into the current folder, so each run gets a fresh
			// temporary folder. The finally block restores the original folder.
			Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("oeview").FullName);
			try
			{
				(int code, string output) = Run(Mailbox, "1", "1");
				Assert.Equal(0, code);
				Assert.Contains("To: dave@example.com; erin@example.com", output);
				Assert.Contains("See the file.", output);
				Assert.Contains("Attachment: ../data.bin (5 bytes)", output);
				// Program keeps only the file name, so "../data.bin" is saved as data.bin inside
				// the temporary folder.
				Assert.Equal(new byte[] { 0, 1, 2, 3, 4 }, File.ReadAllBytes("data.bin"));
			}
			finally
			{
				Directory.SetCurrentDirectory(current);
			}
		}

		[Fact]
		public void ReportsErrors()
		{
			// The trailing "\n" comes from WriteLine, so the check assumes "\n" is the newline.
			Assert.Equal((1, "File not exists\n"), Run(Mailbox + ".missing"));
			Assert.Equal((1, "Bad message\n"), Run(Mailbox, "1", "5"));
		}
	}
}
