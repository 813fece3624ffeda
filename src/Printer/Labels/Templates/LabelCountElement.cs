namespace BraroLin.TSC.Printer.Labels.Templates
{
    /// <summary>
    /// Место в шаблоне, куда подставляется количество этикеток (Quantity).
    /// </summary>
    public class LabelCountElement : ITemplateLineElement
    {
    }
}
