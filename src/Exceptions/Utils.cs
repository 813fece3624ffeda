namespace BraroLin.TSC.Exceptions 
{
	/// <summary>
	/// Вспомогательный код для обработки исключений
	/// </summary>
	internal static class Utils
	{
		/// <summary>
		/// Ключ для идентификации исключений в случае, если чей-то код уже пытался его залогировать. 
		/// Используется в Data исключения.
		/// Пример. Уровнем выше лог уже поставил галочку о том, что данный exception залогирован,
		/// в этом случае мы должны перевыбросить исключение дальше, но не записывать в лог.
		/// </summary>
		public static readonly string WasLoggedKey = "BraroLin.TSC.WasLogged";
	}
}
