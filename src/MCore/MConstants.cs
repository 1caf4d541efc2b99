namespace MCore
{
	/// <summary>
	/// Определяет константы, используемые в MemCore
	/// </summary>
	public class MConstants
	{
		/// <summary>
		/// Размер строки, используемй для записи свойств
		/// </summary>
		public const int MSTRING_LENGTH = 262;

		/// <summary>
		/// An instance adds nothing; MSTRING_LENGTH is a const read through the type.
		/// </summary>
		public MConstants()
		{
		}
	}
}
