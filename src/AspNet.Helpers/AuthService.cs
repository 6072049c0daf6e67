/*
 * Issues signed JWT access tokens for a caller identifier. AuthService copies the secret and
 * lifetime from AuthServiceOptions when it is constructed. CreateToken then builds a token with a
 * single name-identifier claim, an expiry of now plus the lifetime, and an HMAC-SHA256 signature
 * keyed by the secret's ASCII bytes. It returns the serialized token, its expiry and the
 * identifier together in an AuthToken.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace AspNet.Helpers
{
  public class AuthToken
  {
    public string AccessToken { get; set; }
    public DateTime ExpirationDate { get; set; }
    public string Identifier { get; set; }
  }

  public class AuthServiceOptions
  {
    public string Secret { get; set; }
    public int TokenLifetimeMinutes { get; set; }
  }

  public class AuthService
  {
    private readonly string _secret;
    private readonly int _tokenLifetimeMinutes;

    public AuthService(AuthServiceOptions opts)
    {
      _secret = opts.Secret;
      _tokenLifetimeMinutes = opts.TokenLifetimeMinutes;
    }

    public AuthToken CreateToken( string nameIdentifier )
    {
      // The expiry is computed once in UTC and used for both the token and the returned
      // ExpirationDate, so the two match; for example, a 30-minute lifetime at 12:00 UTC gives
      // 12:30 UTC.
      var tokenExpirationTime = DateTime.UtcNow.AddMinutes( _tokenLifetimeMinutes );

      SecurityTokenDescriptor tokenDescriptor = new SecurityTokenDescriptor( )
      {
        Subject = new ClaimsIdentity( new Claim[]{
          new Claim(ClaimTypes.NameIdentifier, nameIdentifier),
        } ),

        Expires = tokenExpirationTime,

        SigningCredentials = new SigningCredentials(
            new SymmetricSecurityKey( GetSecretKey( ) ),
            SecurityAlgorithms.HmacSha256 ),
      };

      JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler( );

      return new AuthToken(  )
                      {
                        AccessToken = tokenHandler.WriteToken( tokenHandler.CreateToken( tokenDescriptor ) ),
                        ExpirationDate = tokenExpirationTime,
                        Identifier  = nameIdentifier
                      } ;
    }

    private byte[] GetSecretKey( )
    {
      // ASCII encoding turns each non-ASCII character of the secret into '?'.
      return Encoding.ASCII.GetBytes( _secret );
    }
  }
}
