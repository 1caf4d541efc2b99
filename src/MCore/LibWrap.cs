namespace MCore
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary>
	/// Предоставляет интерфейс взаимодействия с MCore.dll
	/// </summary>
	public static class LibWrap
	{
		/// <summary>
		/// Every import binds to a stdcall decorated name, Name@N, where N is the bytes of
		/// arguments pushed. For GetFolderProp@12 that is two ints plus the out pointer, 4 + 4 + 4
		/// = 12. Such names exist only in 32-bit builds, so the process must run as x86. A wrong
		/// name fails with EntryPointNotFoundException at the first call, not at load. CharSet.Ansi
		/// converts strings through the system code page, and each ByValTStr field in the structs
		/// takes MSTRING_LENGTH bytes. Buffers passed as StringBuilder or byte[] are written by the
		/// native side in place, so their capacity has to be set beforehand, for example from
		/// GetMailLength, GetMailBodyLength or GetAttachLength.
		/// </summary>
		const string LibName = "MCore.dll";

		/// <summary>
		/// Open mailbox file
		/// </summary>
		/// <param name="fileName">File name</param>
		/// <returns>The handle mailbox</returns>
		[DllImport(LibName, EntryPoint = "OpenMailbox@4", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int OpenMailbox(string fileName);

		/// <summary>
		///  Close mailbox file
		/// </summary>
		/// <param name="handle">The handle mailbox</param>
		[DllImport(LibName, EntryPoint = "CloseMailbox@4", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int CloseMailbox(int handle);

		/// <summary>
		/// Get root folder count in mailbox
		/// </summary>
		/// <param name="mailboxHandle">The handle mailbox</param>
		/// <returns>Root folder count in mailbox</returns>
		[DllImport(LibName, EntryPoint = "GetFolderCount@4", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetFolderCount(int mailboxHandle);

		/// <summary>
		/// Get mailbox's root folder by number
		/// </summary>
		/// <param name="mailboxHandle">The handle mailbox</param>
		/// <param name="folderIdx">Root folder number</param>
		/// <param name="folder">Out parameter - the root folder</param>
		[DllImport(LibName, EntryPoint = "GetFolderProp@12", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetFolderProp(
			int mailboxHandle, 
			int folderIdx, 
			out FolderProp folder);

		/// <summary>
		/// Get mail's info : subject, date time, attach exists, etc
		/// </summary>
		/// <param name="boxHandle">The handle mailbox</param>
		/// <param name="folderIdx">Folder number</param>
		/// <param name="MailIdx">Mail number</param>
		/// <param name="mailprop">Out parameter - mail info</param>
		[DllImport(LibName, EntryPoint = "GetMailProp@16", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetMailProp(
			int boxHandle, 
			int folderIdx,
			int MailIdx, 
			out MailProp mailprop);

		/// <summary>
		/// Get Outlook Express mail default file mailbox location
		/// </summary>
		/// <param name="path">Out parameter - path</param>
		/// <returns>Error code</returns>
		[DllImport(LibName, EntryPoint = "GetOEMailbox@4", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetOEMailbox(StringBuilder path);

		/// <summary>
		/// Get length of mail body
		/// </summary>
		/// <param name="boxHandle">Mailbox handler</param>
		/// <param name="FolderNumber">Folder number</param>
		/// <param name="MailNumber">Mail number</param>
		/// <param name="Len">Out parameter - body length</param>
		[DllImport(LibName, EntryPoint = "GetMailBodyLength@20", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetMailBodyLength(
			int boxHandle, 
			int FolderNumber, 
			int MailNumber, out Int64 Len);

		/// <summary>
		/// Retrieve body part of mail's
		/// </summary>
		/// <param name="boxHandle">Mailbox handler</param>
		/// <param name="folderNumber">Folder number</param>
		/// <param name="mailNumber">Mail number</param>
		/// <param name="body">Out param - body</param>
		[DllImport(LibName, EntryPoint = "GetMailBody@16", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetMailBody(
			int boxHandle, 
			int folderNumber, 
			int mailNumber, 
			[MarshalAs(UnmanagedType.LPStr)]StringBuilder body);

		/// <summary>
		/// Get length of mail
		/// </summary>
		/// <param name="boxHandle">Handle mailbox</param>
		/// <param name="FolderNumber">Folder istem inside mailbox</param>
		/// <param name="MailNumber">Mail item inside folder</param>
		/// <param name="Len">Out param - mail length</param>
		[DllImport(LibName, EntryPoint = "GetMailLength@20", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetMailLength(
			int boxHandle, 
			int FolderNumber, 
			int MailNumber, 
			out Int64 Len);
		
		/// <summary>
		/// Retrieve mail into string 
		/// </summary>
		/// <param name="folderNumber">Folder item inside mailbox</param>
		/// <param name="mailNumber">Mail item inside folder</param>
		/// <param name="mail">Out param - mail text</param>
		[DllImport(LibName, EntryPoint = "GetMail@16", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetMail(
			int boxHandle, 
			int folderNumber, 
			int mailNumber, 
			[MarshalAs(UnmanagedType.LPStr)]StringBuilder mail);
		
		/// <summary>
		/// Get mail attachments count
		/// </summary>
		/// <param name="boxHandle">Mailbox handler</param>
		/// <param name="folderNumber">Folder item inside mailbox</param>
		/// <param name="MailNumber">Mail item inside folder</param>
		/// <returns>Mail item count</returns>
		[DllImport(LibName, EntryPoint = "GetAttachCount@12", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetAttachCount(
			int boxHandle, 
			int folderNumber,
			int MailNumber);
		
		/// <summary>
		/// Get attachment properties
		/// </summary>
		/// <param name="boxHandle">Mailbox handler</param>
		/// <param name="folderNumber">Folder number</param>
		/// <param name="MailNumber">Mail number</param>
		/// <param name="AttachNumber">Attachment number</param>
		/// <param name="attachprop">Out param - attachment properties</param>
		[DllImport(LibName, EntryPoint = "GetAttachProp@16", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetAttachProp(
			int boxHandle, 
			int folderNumber, 
			int MailNumber, 
			int AttachNumber, 
			out AttachProp attachprop);
		
		/// <summary>
		/// Get length of attachment 
		/// </summary>
		/// <param name="boxHandle">Box handle</param>
		/// <param name="folderNumber">Folder item in mailbox</param>
		/// <param name="mailNumber">Mail item in folder</param>
		/// <param name="attachNumber">Attachment item in mail</param>
		/// <param name="Len">Out param - file length</param>
		[DllImport(LibName, EntryPoint = "GetAttachLength@20", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetAttachLength(
			int boxHandle, 
			int folderNumber, 
			int mailNumber, 
			int attachNumber,
			out int Len);
		
		/// <summary>
		/// Retrieve attachment into byte buffer
		/// </summary>
		/// <param name="boxHandle">Box handle</param>
		/// <param name="folderNumber">Folder item inside mailbox</param>
		/// <param name="mailNumber">Mail item inside folder</param>
		/// <param name="attachNumber">Attachment item inside mail</param>
		[DllImport(LibName, EntryPoint = "GetAttach@16", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetAttach(
			int boxHandle,
			int folderNumber, 
			int mailNumber,
			int attachNumber,
			[MarshalAs(UnmanagedType.LPArray)]byte[] file);
		
		[DllImport(LibName, EntryPoint = "GetCoreVersion@0", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetCoreVersion();
		
		/// <summary>
		/// The key goes out as a null-terminated ANSI string. Nothing is returned; among these
		/// imports, GetRegisterStatus is the one that reports a registration result as a value.
		/// </summary>
		[DllImport(LibName, EntryPoint = "SetRegisterKey@4", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern void SetRegisterKey(
			[MarshalAs(UnmanagedType.LPStr)]string key);
		
		/// <summary>
		/// Without MarshalAs, a bool return is read as a 4-byte Win32 BOOL: zero is false, any
		/// other value is true.
		/// </summary>
		[DllImport(LibName, EntryPoint = "GetRegisterStatus@0", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern bool GetRegisterStatus();

		/// <summary>
		/// Neither takes nor returns data, so whatever it produces does not reach managed code
		/// through this signature.
		/// </summary>
		[DllImport(LibName, EntryPoint = "GetRegisterInfo@0", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern void GetRegisterInfo();

		/// <summary>
		/// The flag is passed by default as a 4-byte Win32 BOOL, 1 for true and 0 for false.
		/// </summary>
		[DllImport(LibName, EntryPoint = "SetDebugMode@2", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern void SetDebugMode(bool enabled);

		/// <summary>
		/// Same flag marshalling as SetDebugMode: one Win32 BOOL, with true sent as 1.
		/// </summary>
		[DllImport(LibName, EntryPoint = "ShowDebugConsole@2", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern void ShowDebugConsole(bool enabled);
	}
}
