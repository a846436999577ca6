using System.Collections.Generic;

namespace VRageEditor.Validators
{
    /// <summary>
    /// Simple interface for custom validation rules.
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Each returned string is one validation message. An empty sequence means no problems were
        /// found.
        /// </summary>
        IEnumerable<string> Validate();
    }
}
