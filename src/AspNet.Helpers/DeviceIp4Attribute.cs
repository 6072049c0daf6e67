using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Sockets;

namespace AspNet.Helpers
{
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
  public class DeviceIp4Attribute : ValidationAttribute
  {
    public override bool IsValid( object value )
    {
      var address = value as string;

      // Null, empty and whitespace-only values fail, so the attribute also acts as a required
      // check.
      if( string.IsNullOrWhiteSpace( address ) )
      {
        return( false );
      }

      // IPAddress.TryParse also accepts IPv6 text and short IPv4 forms such as "1.2", so only an
      // IPv4 address written as four parts passes.
      return IPAddress.TryParse( address, out IPAddress ip ) && ip.AddressFamily == AddressFamily.InterNetwork
        && address.Split( '.' ).Length == 4;
    }
  }
}
