// Stand-in for the Revit host API (RevitAPI.dll): the element collector and its filters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilteredElementCollector
  {
    private IEnumerable<Element> m_elements;

    public FilteredElementCollector(Document document) { m_elements = document.Elements; }

    public FilteredElementCollector OfClass(Type type) { return WherePasses(new ElementClassFilter(type)); }

    public FilteredElementCollector WherePasses(ElementFilter filter)
    {
      m_elements = m_elements.Where(filter.PassesElement).ToList();
      return this;
    }

    /// <summary>
    /// With no filter applied this returns every element, whereas Revit throws when a collector
    /// that has no filter is iterated.
    /// </summary>
    public IList<Element> ToElements() { return m_elements.ToList(); }
  }

  public abstract class ElementFilter
  {
    public abstract bool PassesElement(Element element);
  }

  public class ElementClassFilter : ElementFilter
  {
    private readonly Type m_type;
    private readonly bool m_inverted;

    public ElementClassFilter(Type type, bool inverted = false)
    {
      m_type = type;
      m_inverted = inverted;
    }

    public override bool PassesElement(Element element) { return m_type.IsInstanceOfType(element) != m_inverted; }
  }

  public class ElementCategoryFilter : ElementFilter
  {
    private readonly ElementId m_categoryId;

    public ElementCategoryFilter(BuiltInCategory category) { m_categoryId = new ElementId((int)category); }

    public override bool PassesElement(Element element) { return element.Category != null && element.Category.Id == m_categoryId; }
  }

  public class LogicalAndFilter : ElementFilter
  {
    private readonly ElementFilter m_first, m_second;

    public LogicalAndFilter(ElementFilter first, ElementFilter second) { m_first = first; m_second = second; }

    public override bool PassesElement(Element element) { return m_first.PassesElement(element) && m_second.PassesElement(element); }
  }

  public class LogicalOrFilter : ElementFilter
  {
    private readonly ElementFilter m_first, m_second;

    public LogicalOrFilter(ElementFilter first, ElementFilter second) { m_first = first; m_second = second; }

    public override bool PassesElement(Element element) { return m_first.PassesElement(element) || m_second.PassesElement(element); }
  }
}
