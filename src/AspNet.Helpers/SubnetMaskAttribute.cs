/*
 * Accepts a value only if it is a string that NetValidator accepts as an IPv4 subnet mask; null
 * and non-string values fail.
 */
using DotNet.Helpers;
using System.ComponentModel.DataAnnotations;

namespace AspNet.Helpers
{
  public class SubnetMaskAttribute : ValidationAttribute
  {
    public override bool IsValid( object value )
    {
      if( value is string subnetMask )
      {
        return( new NetValidator( ).ValidateIPv4SubnetMaskFormat( subnetMask ) );
      }
      else
      {
        return( false );
      }
    }
  }
}
