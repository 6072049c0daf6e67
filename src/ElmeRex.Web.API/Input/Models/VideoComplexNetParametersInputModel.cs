/*
 * Carries a controller's IP address, subnet mask and gateway. Each is checked only by its format
 * attribute, which reports a fixed message when the value is rejected.
 */
using AspNet.Helpers;

namespace ElmeRex.Web.API.Input.Models
{
    public class VideoComplexNetParametersInputModel
    {
        [DeviceIp4Attribute(ErrorMessage = "IP адрес контроллера имеет неверный формат")]
        public string Ip { get; set; }

        [SubnetMaskAttribute(ErrorMessage = "Маска подсети имеет неверный формат")]
        public string Mask { get; set; }

        [DeviceIp4Attribute(ErrorMessage = "Основной шлюз имеет неверный формат")]
        public string Gateway { get; set; }
    }
}
