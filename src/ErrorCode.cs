namespace BraroLin.TSC
{
/// <summary>
/// Describes all error codes
/// </summary>
/// <remarks>
/// Values less than zero indicate that an error has occurred
/// </remarks>
public enum ErrorCode : int
{
    /// <summary>
	/// No error has occurred
	/// </summary>
	Ok = 0,

    /// <summary>
    /// Some unspecified error
    /// </summary>
    Others = -1,

    /// <summary>
    /// Unknown error
    /// </summary>
    Unknown = -2,
    
    /// <summary>
	/// Printer is not opened
	/// </summary>
	PrinterIsNotOpened = -3,

	/// <summary>
	/// Communication Error
	/// </summary>
	CommunicationError = -4,

	/// <summary>
	/// Wrong answer from printer
	/// </summary>
	WrongAnswer = -5,

	/// <summary>
	/// Method argument value is invalid
	/// </summary>
	MethodArgValueInvalid = -6,

	/// <summary>
	/// Unknown action name
	/// </summary>
	UnknownAction = -7,

	/// <summary>
	/// Xml document is invalid
	/// </summary>
	XmlInvalid = -8,

	/// <summary>
	/// Formatting is invalid
	/// </summary>
	FormattingInvalid = -9,

	/// <summary>
	/// Image is invalid
	/// </summary>
	ImageInvalid = -10,

	/// <summary>
	/// Label is invalid
	/// </summary>
	LabelInvalid = -11,
};
}
