// Stand-in for the CsQuery package, which the registry does not serve: one element of a CQ
// selection, with only the members Lief calls.
namespace CsQuery
{
    public interface IDomObject
    {
        /// <summary>
        /// The element's attribute values by name; null when the attribute is missing.
        /// </summary>
        IAttributeCollection Attributes { get; }

        /// <summary>
        /// The element's own text, without the text of its child elements.
        /// </summary>
        string InnerText { get; }

        string GetAttribute(string name);

        bool HasAttribute(string name);

        /// <summary>
        /// A selection holding only this element; selecting from it searches below it.
        /// </summary>
        CQ Cq();
    }

    public interface IAttributeCollection
    {
        string this[string name] { get; }
    }
}
