/*
 * Pairs a secure object and one of its video complexes with a count of connection losses.
 */
using ElmeRex.Web.API.Output.Models;

namespace ElmeRex.Web.API.Models.Output
{
    public class ComplexConnectionLossCountOutputModel
    {
        public SecureObjectOutputModel SecureObject { get; set; }
        public VideoComplexOutputModel VideoComplex { get; set; }
        public int ConnectioLossCount { get; set; }
    }
}
