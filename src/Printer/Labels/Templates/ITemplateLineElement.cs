namespace BraroLin.TSC.Printer.Labels.Templates
{
    /// <summary>
    /// Элемент линии шаблона
    /// </summary>
    public interface ITemplateLineElement
    {
    }
}
