// Stand-in for the vendor association-management API: code-valued properties (a code with its description and the list of allowed codes)
using System.Collections.Generic;

namespace TIMSS.API.Core
{
    /// <summary>A code-valued property of a business object; the plain text of the code is the
    /// object's matching "...String" property.</summary>
    public interface ICode
    {
        string Code { get; }
        string Description { get; }
        ICodeList List { get; }
        void ResetCodeValue();
    }

    /// <summary>The codes allowed for a code-valued property, by code.</summary>
    public interface ICodeList : IEnumerable<ICodeListItem>
    {
        ICodeListItem this[string code] { get; }
        bool Contains(string code);
    }

    public interface ICodeListItem
    {
        string Code { get; }
        string Description { get; }
        ICode ToCodeObject();
    }
}
