namespace MCore
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// Структура свойств аттачей письма
	/// </summary>
	public struct AttachProp
	{
		/// <summary>
		/// Имя файла аттача
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=MConstants.MSTRING_LENGTH)]
		public string FileName;
		
		/// <summary>
		/// Номер аттача в письме
		/// </summary>
		public int Number;
		
		/// <summary>
		/// Размер аттача
		/// </summary>
		public long Size;

	}
}
