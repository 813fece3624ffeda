namespace BraroLin.TSC.Printer
{
	/// <summary>
	/// Информация о кодовом каталоге памяти принтера
	/// </summary>
	internal class MemoryInfo
	{
		public ulong Capacity { get; set; }
		public ulong Available { get; set; }
		/// <summary>
		/// Subclasses extend this text with their own fields.
		/// </summary>
		protected virtual string GetValuesString()
		{
			return string.Format("Capacity={0}, Available={1}", Capacity, Available);
		}
		public override string ToString()
		{
			// Doubled braces are literal, e.g. "MemoryCardInfo={Capacity=8, Available=4,
			// IsInstalled=True}".
			return string.Format("{0}={{{1}}}", GetType().Name, GetValuesString());
		}
	}

	/// <summary>
	/// Информация по карте памяти
	/// </summary>
	internal class MemoryCardInfo : MemoryInfo
	{
		public bool IsInstalled { get; set; }
		protected override string GetValuesString()
		{
			return base.GetValuesString() + ", IsInstalled=" + IsInstalled;
		}
	}

}
