/*
 * Ordered list of line elements built fluently. Create starts a line with one element, and
 * AddElement appends an element and returns the same line.
 */
using System.Collections.Generic;
using System.Linq;

namespace BraroLin.TSC.Printer.Labels.Templates
{
	/// <summary>
	/// Линия шаблона
	/// </summary>
	public class TemplateLine
	{
		public TemplateLine AddElement(ITemplateLineElement element)
		{
			_elements.Add(element);
			return this;
		}

		public static TemplateLine Create(ITemplateLineElement element)
		{
			return new TemplateLine().AddElement(element);
		}

		public IEnumerable<ITemplateLineElement> Elements
		{
			get { return _elements; }
		}

		public override string ToString()
		{
			// Joins the element texts with ', ', e.g. elements A and B give 'A, B'. An empty line
			// gives an empty string.
			return _elements.Aggregate(string.Empty, (workingSentence, next) => workingSentence + (string.IsNullOrEmpty(workingSentence) ? string.Empty : ", ") + next.ToString());
		}

		private List<ITemplateLineElement> _elements = new List<ITemplateLineElement>();
	}
}
