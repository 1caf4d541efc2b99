namespace MCore
{
	using System;

	/// <summary>
	/// Error codes
	/// </summary>
	public static class Errors
	{
		/// <summary>
		/// Код успешного завершения( без ошибок )
		/// </summary>
		public const int OMS_OK = 0;
		/// <summary>
		/// Код ошибки - в параметре не указано имя OE Storage файла
		/// </summary>
		public const int OMS_UNDEFINEDSTORAGEFILE = 1;

		/// <summary>
		///  Код ошибки - файл не найден
		/// </summary>
		public const int OMS_FILENOTEXISTS = 2;
		/// <summary>
		/// Код ошибки - не возможно инициализировать подключение к MAPI
		/// </summary>
		public const int OMS_MAPINOTINITIALIZE = 3;
		/// <summary>
		/// Код ошибки - не возможно присоединить файл ящика
		/// </summary>
		public const int OMS_MAPINOTOPENSTORAGE = 4;
		/// <summary>
		/// Код ошибки - не возможно отсоединить файл ящика
		/// </summary>
		public const int OMS_NOT = 5;
		/// <summary>
		/// Код ошибки - в файле нет папок
		/// </summary>
		public const int OMS_NOFOLDERS = 6;
		/// <summary>
		/// Код ошибки - предыдущая сессия не закрыта
		/// </summary>
		public const int OMS_NOCURRENTSESSIONCLOSED = 7;
		/// <summary>
		/// Код ошибки - ручка ящика указывает на плохой или несуществующий файл ящика
		/// </summary>
		public const int OMS_BADSTORAGEHANDLE =8;


		/// <summary>
		/// Код ошибки - папка не найдена
		/// </summary>
		public const int OMS_FOLDERNOTFOUND =9;
		/// <summary>
		/// Код ошибки - в папке нет сообщения с указанным индексом
		/// </summary>
		public const int OMS_BADMESSAGE =10;
		/// <summary>
		/// Код ошибки - не указано имя файла профиля
		/// </summary>
		public const int OMS_NOPROFILEOPEN=11;
		/// <summary>
		/// Код ошибки - невозможно создать файл выходного сообщения
		/// </summary>
		public const int OMS_CANSAVEMESSAGETOFILE=12;

		/// <summary>
		/// Код ошибки - нет аттача c указанным индексом
		/// </summary>
		public const int OMS_NOATTACH = 13;
		/// <summary>
		/// Код ошибки - неверная версия файла хранилища
		/// </summary>
		public const int OMS_INVALIDSTORAGEVERSION = 14;

		/// <summary>
		/// 0xF00 is 3840, far outside the 0 to 15 used by the other codes, so it never collides
		/// with them in ToString. It is a separate value from OMS_OK and gets its own text.
		/// </summary>
		public const int OMS_NOERROR =0xF00;
		/// <summary>
		/// Код ошибки - система вернула NULL в ответ на запрос памяти( неверный параметр или переполнение процесса )
		/// </summary>
		public const int OMS_MEMORYALLOCATIONERROR =15;
		

		/// <summary>
		/// Получает описание ошибки по её коду
		/// </summary>
		/// <param name="code">Код ошибки</param>
		/// <returns>Описание ошибки</returns>
		public static string ToString(int code)
		{
			// Each constant must keep a distinct value, because two equal ones would give
			// duplicate case labels and the file would not compile. Only the codes defined in this
			// class are mapped.
			switch(code)
			{
				// OMS_OK (0) gives "OK" while OMS_NOERROR (0xF00) gives "No error", so callers
				// that compare the text must allow for both.
				case Errors.OMS_OK:
					return "OK";
				case Errors.OMS_UNDEFINEDSTORAGEFILE:
					return "Undefined storage file";
				case Errors.OMS_FILENOTEXISTS:
					return "File not exists";
				case Errors.OMS_MAPINOTINITIALIZE:
					return "MAPI not initialized";
				case Errors.OMS_MAPINOTOPENSTORAGE:
					return "MAPI not open storage";
				case Errors.OMS_NOT:
					return "Cannot close Mailbox handle or cannot disconnect interface (OMS_NOT)";
				case Errors.OMS_NOFOLDERS:
					return "No folders";
				case Errors.OMS_NOCURRENTSESSIONCLOSED:
					return "Current session not closed";
				case Errors.OMS_BADSTORAGEHANDLE:
					return "Bad storage handle";
				case Errors.OMS_FOLDERNOTFOUND:
					return "Folder not found";
				case Errors.OMS_BADMESSAGE:
					return "Bad message";
				case Errors.OMS_NOPROFILEOPEN:
					return "No profile open";
				case Errors.OMS_CANSAVEMESSAGETOFILE:
					return "Can not save message to file";
				case Errors.OMS_NOATTACH:
					return "No attach";
				case Errors.OMS_INVALIDSTORAGEVERSION:
					return "Invalid storage version";
				case Errors.OMS_NOERROR:
					return "No error";
				case Errors.OMS_MEMORYALLOCATIONERROR:
					return "Memory allocation error";
				// Reached for negative numbers and for any value the native calls return that has
				// no constant here.
				default:
					return "Unknown error";
			}

		}
	}
}
