namespace MCore
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Структура свойств папки
	/// </summary>
	public struct FolderProp
	{
		/// <summary>
		/// Имя папки
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=MConstants.MSTRING_LENGTH)]
		public string Name;
		
		/// <summary>
		/// Полный путь к папке, не содержащий имя файла ящика
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=MConstants.MSTRING_LENGTH)]
		public string Path;

		/// <summary>
		/// Имя файла папки
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=MConstants.MSTRING_LENGTH)]
		public string FolderFile;
		
		/// <summary>
		/// Комментарий к папке
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=MConstants.MSTRING_LENGTH)]
		public string Comment;
		
		/// <summary>
		/// Указывает id папки
		/// </summary>
		public int Id;
		
		/// <summary>
		/// Указывает parent id папки
		/// </summary>
		public int ParentId;
		
		/// <summary>
		/// Порядковый индекс папки
		/// </summary>
		public int Index;

		/// <summary>
		/// Количество писем в папке
		/// </summary>
		public int MailCount;
		
		/// <summary>
		/// Размер папки
		/// </summary>
		public long Size;
		
	}
}
