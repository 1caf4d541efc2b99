/*
 * Checks the MCore LibWrap calls against the store that TestStore.Build writes into a new
 * temporary folder, with each test opening its own handle and closing it at the end. The tests pin
 * the error codes returned for bad handles, paths, indexes and files, and the values read back:
 * folder properties, parsed headers, mail text and body, attachment bytes, the default mailbox
 * found through OE_STORE_ROOT, and error descriptions.
 */
namespace Tests
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Text;
	using MCore;
	using Xunit;

	public class LibWrapTests
	{
		/// <summary>
		/// Inbox.dbx lies beside Folders.dbx because Build writes both files into the same new
		/// folder.
		/// </summary>
		static readonly string Mailbox = TestStore.Build();

		static readonly string Inbox = Path.Combine(Path.GetDirectoryName(Mailbox), "Inbox.dbx");

		/// <summary>
		/// These libc calls change the process environment directly, so DefaultMailbox can set and
		/// clear OE_STORE_ROOT.
		/// </summary>
		[DllImport("libc")]
		static extern int setenv(string name, string value, int overwrite);

		[DllImport("libc")]
		static extern int unsetenv(string name);

		/// <summary>
		/// Casting the low half to uint keeps its top bit from being sign-extended over the high
		/// half. The result is UTC, unlike Program's local time, so it compares with TestStore's
		/// UTC values.
		/// </summary>
		static DateTime Date(FILETIME time)
		{
			return DateTime.FromFileTimeUtc(((long)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime);
		}

		[Fact]
		public void OpenAndClose()
		{
			int handle = LibWrap.OpenMailbox(Mailbox);
			// Program treats a result below OMS_NOERROR as an error code, so a usable handle lies
			// above it.
			Assert.True(handle > Errors.OMS_NOERROR);
			Assert.Equal(Errors.OMS_OK, LibWrap.CloseMailbox(handle));
			// A second close is refused, so the first close released the handle.
			Assert.Equal(Errors.OMS_BADSTORAGEHANDLE, LibWrap.CloseMailbox(handle));

			string text = Path.Combine(Path.GetDirectoryName(Mailbox), "text.txt");
			File.WriteAllText(text, "not a mailbox");
			Assert.Equal(Errors.OMS_UNDEFINEDSTORAGEFILE, LibWrap.OpenMailbox(""));
			Assert.Equal(Errors.OMS_FILENOTEXISTS, LibWrap.OpenMailbox(Mailbox + ".missing"));
			// Inbox.dbx is a real store file, but it was built with a different header kind than
			// Folders.dbx, so it is refused like plain text.
			Assert.Equal(Errors.OMS_INVALIDSTORAGEVERSION, LibWrap.OpenMailbox(text));
			Assert.Equal(Errors.OMS_INVALIDSTORAGEVERSION, LibWrap.OpenMailbox(Inbox));
		}

		[Fact]
		public void Folders()
		{
			int handle = LibWrap.OpenMailbox(Mailbox);
			FolderProp top, inbox;
			// Index 0 is "Local Folders" with Id 1, and index 1 is "Inbox", whose ParentId of 1
			// links it to that folder and gives it the Path "Local Folders/Inbox".
			Assert.Equal(2, LibWrap.GetFolderCount(handle));
			Assert.Equal(Errors.OMS_OK, LibWrap.GetFolderProp(handle, 0, out top));
			Assert.Equal(Errors.OMS_OK, LibWrap.GetFolderProp(handle, 1, out inbox));
			Assert.Equal(("Local Folders", "", 0, 1), (top.Path, top.FolderFile, top.MailCount, top.Id));
			Assert.Equal(("Inbox", "Local Folders/Inbox", "Inbox.dbx", ""), (inbox.Name, inbox.Path, inbox.FolderFile, inbox.Comment));
			Assert.Equal((2, 1, 1, 2), (inbox.Id, inbox.ParentId, inbox.Index, inbox.MailCount));
			// Size is the byte length of the folder's own .dbx file.
			Assert.Equal(new FileInfo(Inbox).Length, inbox.Size);

			Assert.Equal(Errors.OMS_FOLDERNOTFOUND, LibWrap.GetFolderProp(handle, 2, out top));
			LibWrap.CloseMailbox(handle);
		}

		[Fact]
		public void MailProps()
		{
			int handle = LibWrap.OpenMailbox(Mailbox);
			MailProp plain, mail;
			Assert.Equal(Errors.OMS_OK, LibWrap.GetMailProp(handle, 1, 0, out plain));
			// Mail 0 is TestStore.Plain, which is longer than one 0x200-byte block, so Size
			// matches only if the block chain is followed.
			Assert.Equal(("Alice Smith", "alice@example.com", "Hello"), (plain.SenderName, plain.SenderAddr, plain.Subject));
			Assert.Equal((TestStore.Plain.Length, false, false), (plain.Size, plain.HasAttach, plain.NewsGroup));

			Assert.Equal(Errors.OMS_OK, LibWrap.GetMailProp(handle, 1, 1, out mail));
			Assert.Equal(("2@example.com", "Report", true, true), (mail.MessageID, mail.Subject, mail.NewsGroup, mail.HasAttach));
			Assert.StartsWith("From: Carol <carol@example.com>", mail.Header);
			// Recipients are split into names and addresses, each list joined with "; ".
			Assert.Equal(("Dave; Erin", "dave@example.com; erin@example.com"), (mail.RecipientNames, mail.RecipientAddresses));
			Assert.Equal(("Frank <frank@example.com>", "Frank", "frank@example.com"), (mail.CC, mail.CCNames, mail.CCAddresses));
			Assert.Equal(("Gina <gina@example.com>", "Gina", "gina@example.com"), (mail.BCC, mail.BCCNames, mail.BCCAddresses));
			Assert.Equal((TestStore.Created, TestStore.Received), (Date(mail.CreateDate), Date(mail.RecvDate)));

			// Index 2 is past both mails, folder 0 has no folder file, and folder 2 does not
			// exist.
			Assert.Equal(Errors.OMS_BADMESSAGE, LibWrap.GetMailProp(handle, 1, 2, out mail));
			Assert.Equal(Errors.OMS_FILENOTEXISTS, LibWrap.GetMailProp(handle, 0, 0, out mail));
			Assert.Equal(Errors.OMS_FOLDERNOTFOUND, LibWrap.GetMailProp(handle, 2, 0, out mail));
			LibWrap.CloseMailbox(handle);
		}

		[Fact]
		public void MailTextAndBody()
		{
			int handle = LibWrap.OpenMailbox(Mailbox);
			long length;
			Assert.Equal(Errors.OMS_OK, LibWrap.GetMailLength(handle, 1, 0, out length));
			// The capacity of length + 1 leaves room for the text plus a terminating character.
			StringBuilder text = new StringBuilder((int)length + 1);
			Assert.Equal(Errors.OMS_OK, LibWrap.GetMail(handle, 1, 0, text));
			Assert.Equal(TestStore.Plain, text.ToString());

			Assert.Equal(Errors.OMS_OK, LibWrap.GetMailBodyLength(handle, 1, 1, out length));
			StringBuilder body = new StringBuilder((int)length + 1);
			Assert.Equal(Errors.OMS_OK, LibWrap.GetMailBody(handle, 1, 1, body));
			// Body is only the text/plain part. Trim drops its line break, while the next check
			// compares the untrimmed length.
			Assert.Equal("See the file.", body.ToString().Trim());
			Assert.Equal(length, body.Length);

			Assert.Equal(Errors.OMS_BADMESSAGE, LibWrap.GetMailLength(handle, 1, 2, out length));
			LibWrap.CloseMailbox(handle);
		}

		[Fact]
		public void Attachments()
		{
			int handle = LibWrap.OpenMailbox(Mailbox);
			AttachProp attach;
			int length;
			Assert.Equal((0, 1), (LibWrap.GetAttachCount(handle, 1, 0), LibWrap.GetAttachCount(handle, 1, 1)));
			Assert.Equal(Errors.OMS_OK, LibWrap.GetAttachProp(handle, 1, 1, 0, out attach));
			// FileName keeps the "../" exactly as the header gives it.
			Assert.Equal(("../data.bin", 0, 5L), (attach.FileName, attach.Number, attach.Size));
			Assert.Equal(Errors.OMS_OK, LibWrap.GetAttachLength(handle, 1, 1, 0, out length));
			byte[] file = new byte[length];
			Assert.Equal(Errors.OMS_OK, LibWrap.GetAttach(handle, 1, 1, 0, file));
			Assert.Equal(new byte[] { 0, 1, 2, 3, 4 }, file);

			// Mail 1 has only attachment 0, and mail 0 has none.
			Assert.Equal(Errors.OMS_NOATTACH, LibWrap.GetAttachProp(handle, 1, 1, 1, out attach));
			Assert.Equal(Errors.OMS_NOATTACH, LibWrap.GetAttachLength(handle, 1, 0, 0, out length));
			LibWrap.CloseMailbox(handle);
		}

		[Fact]
		public void DefaultMailbox()
		{
			StringBuilder path = new StringBuilder(MConstants.MSTRING_LENGTH);
			unsetenv("OE_STORE_ROOT");
			// With no OE_STORE_ROOT set, no profile is found.
			Assert.Equal(Errors.OMS_NOPROFILEOPEN, LibWrap.GetOEMailbox(path));
			setenv("OE_STORE_ROOT", Path.GetDirectoryName(Mailbox), 1);
			Assert.Equal(Errors.OMS_OK, LibWrap.GetOEMailbox(path));
			Assert.Equal(Mailbox, path.ToString());
			// A root that names a file rather than a folder yields OMS_FILENOTEXISTS.
			setenv("OE_STORE_ROOT", Mailbox, 1);
			Assert.Equal(Errors.OMS_FILENOTEXISTS, LibWrap.GetOEMailbox(path));
			// Clearing the variable again keeps later tests from inheriting it.
			unsetenv("OE_STORE_ROOT");
		}

		[Fact]
		public void RegistrationIsRefused()
		{
			LibWrap.SetRegisterKey("ANY-KEY");
			Assert.False(LibWrap.GetRegisterStatus());
		}

		[Fact]
		public void ErrorDescriptions()
		{
			Assert.Equal("File not exists", Errors.ToString(Errors.OMS_FILENOTEXISTS));
			// Codes without a description map to "Unknown error".
			Assert.Equal("Unknown error", Errors.ToString(99));
		}
	}
}
