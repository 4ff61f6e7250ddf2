using System.Collections.Generic;

namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// This enum defines stack types.
    /// </summary>
    public enum StackType 
    {        
        /// <summary>
        /// Not a stack
        /// </summary>
        /// <remarks>
        /// May be deprecated in the future
        /// </remarks>
        NotAStack,

        /// <summary>
        /// Priority stack
        /// </summary>
        VIP,

        /// <summary>
        /// Company stack
        /// </summary>
        Company,

        /// <summary>
        /// About stack
        /// </summary>
        Stack,

        WellKnownByEmail = VIP,
        WellKnownByCompanyName = Company,
        UserCreated = Stack,
        Local
    }
}
