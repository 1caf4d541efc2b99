namespace OEView
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Text;
	using MCore;

	/// <summary>
	/// Console viewer of an Outlook Express mailbox
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Lists the folders and mails of a mailbox, or shows one mail and saves its attachments
		/// </summary>
		/// <param name="args">[mailbox [folder mail]]; without a mailbox the default one is taken</param>
		/// <returns>0, or 1 on an error</returns>
		public static int Main(string[] args)
		{
			try
			{
				// OpenMailbox returns either a handle or an error code, so its result is tested
				// before use.
				int handle = LibWrap.OpenMailbox(args.Length > 0 ? args[0] : DefaultMailbox());
				// A result below OMS_NOERROR is an error code rather than a handle; any handle is
				// mapped to OMS_OK so Check lets it pass.
				Check(handle < Errors.OMS_NOERROR ? handle : Errors.OMS_OK);
				try
				{
					// A single extra argument is ignored and the mailbox is listed.
					if (args.Length > 2)
					{
						ShowMail(handle, int.Parse(args[1]), int.Parse(args[2]));
					}
					else
					{
						List(handle);
					}
				}
				finally
				{
					// The mailbox is closed even when listing or showing throws; the result of the
					// close is not checked.
					LibWrap.CloseMailbox(handle);
				}
				return 0;
			}
			catch (ExternalException e)
			{
				// Only errors raised by Check end here with exit code 1; other exceptions leave
				// Main.
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}

		/// <summary>
		/// Throws the description of an error code other than OMS_OK
		/// </summary>
		/// <param name="code">Error code</param>
		static void Check(int code)
		{
			if (code != Errors.OMS_OK)
			{
				throw new ExternalException(Errors.ToString(code), code);
			}
		}

		static string DefaultMailbox()
		{
			StringBuilder path = new StringBuilder(MConstants.MSTRING_LENGTH);
			Check(LibWrap.GetOEMailbox(path));
			return path.ToString();
		}

		static DateTime Date(FILETIME time)
		{
			// The low half is cast to uint so its top bit is not sign-extended over the high half;
			// a low word of -1 would otherwise turn the whole value into -1. The time is shown in
			// local time.
			return DateTime.FromFileTime(((long)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime);
		}

		/// <summary>
		/// Prints each folder and, under it, its mails
		/// </summary>
		/// <param name="handle">The handle mailbox</param>
		static void List(int handle)
		{
			int count = LibWrap.GetFolderCount(handle);
			for (int folderIdx = 0; folderIdx < count; folderIdx++)
			{
				FolderProp folder;
				Check(LibWrap.GetFolderProp(handle, folderIdx, out folder));
				Console.WriteLine("{0}\t{1}\t{2} mails", folderIdx, folder.Path, folder.MailCount);
				for (int mailIdx = 0; mailIdx < folder.MailCount; mailIdx++)
				{
					MailProp mail;
					Check(LibWrap.GetMailProp(handle, folderIdx, mailIdx, out mail));
					Console.WriteLine("\t{0}\t{1}\t{2} <{3}>\t{4}{5}", mailIdx, Date(mail.RecvDate), mail.SenderName,
						mail.SenderAddr, mail.Subject, mail.HasAttach ? "\t[attach]" : "");
				}
			}
		}

		/// <summary>
		/// Prints a mail and its body, and writes its attachments into the current folder
		/// </summary>
		/// <param name="handle">The handle mailbox</param>
		/// <param name="folderIdx">Folder number</param>
		/// <param name="mailIdx">Mail number</param>
		static void ShowMail(int handle, int folderIdx, int mailIdx)
		{
			MailProp mail;
			Check(LibWrap.GetMailProp(handle, folderIdx, mailIdx, out mail));
			Console.WriteLine("From: {0} <{1}>", mail.SenderName, mail.SenderAddr);
			Console.WriteLine("To: {0}", mail.RecipientAddresses);
			Console.WriteLine("CC: {0}", mail.CC);
			Console.WriteLine("Subject: {0}", mail.Subject);
			Console.WriteLine("Created: {0}", Date(mail.CreateDate));
			Console.WriteLine("Received: {0}", Date(mail.RecvDate));

			long length;
			Check(LibWrap.GetMailBodyLength(handle, folderIdx, mailIdx, out length));
			// One more than the reported length leaves room for the terminating null.
			StringBuilder body = new StringBuilder((int)length + 1);
			Check(LibWrap.GetMailBody(handle, folderIdx, mailIdx, body));
			Console.WriteLine();
			Console.WriteLine(body);

			int count = LibWrap.GetAttachCount(handle, folderIdx, mailIdx);
			for (int attachIdx = 0; attachIdx < count; attachIdx++)
			{
				AttachProp attach;
				Check(LibWrap.GetAttachProp(handle, folderIdx, mailIdx, attachIdx, out attach));
				Console.WriteLine("Attachment: {0} ({1} bytes)", attach.FileName, attach.Size);
				int size;
				Check(LibWrap.GetAttachLength(handle, folderIdx, mailIdx, attachIdx, out size));
				byte[] file = new byte[size];
				Check(LibWrap.GetAttach(handle, folderIdx, mailIdx, attachIdx, file));
				// Only the file name part is kept, so an attachment named "../data.bin" is written
				// as data.bin in the current folder.
				File.WriteAllBytes(Path.GetFileName(attach.FileName), file);
			}
		}
	}
}
