/*
 * Attachment kinds from the Redemption library, made type-equivalent by TypeIdentifier. The
 * explicit values are the integers exchanged over COM, so they must not be renumbered.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Redemption
{
    [TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.rdoAttachmentType")]
    public enum rdoAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddedItem = 5,
        olOLE = 6,
        olOneDrive = 7
    }
}
