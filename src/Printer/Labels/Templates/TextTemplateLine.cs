namespace BraroLin.TSC.Printer.Labels.Templates
{
	/// <summary>
	/// Текстовая линия шаблона. Отличается от произвольной линии тем, что может содержать форматированный текст.
	/// </summary>
	public class TextTemplateLine : TemplateLine
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public TextTemplateLine(TextFormattingRecord fr)
		{
			// Stored as given, with no null check.
			_formattingRecord = fr;
		}

		public TextFormattingRecord FormattingRecord
		{
			get { return _formattingRecord; }
		}

		private TextFormattingRecord _formattingRecord;
	}
}
