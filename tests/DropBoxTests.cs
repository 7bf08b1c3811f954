using System;
using FileController;
using Xunit;

namespace Tests
{
    public class DropBoxTests
    {
        [Fact]
        public void OAuthSignatureMatchesSpecificationExample()
        {
            string url, parameters;
            string signature = new OAuthBase().GenerateSignature(new Uri("http://photos.example.net/photos?file=vacation.jpg&size=original"),
                "dpf43f3p2l4k3l03", "kd94hf93k423kf44", "nnch734d00sl2jdk", "pfkkdhi9sl3r4s00", "GET", "1191242096", "kllo9940pd9333jh",
                OAuthBase.SignatureTypes.HMACSHA1, out url, out parameters);
            Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", signature);
            Assert.Equal("http://photos.example.net/photos", url);
            Assert.Equal("file=vacation.jpg&oauth_consumer_key=dpf43f3p2l4k3l03&oauth_nonce=kllo9940pd9333jh&oauth_signature_method=HMAC-SHA1&oauth_timestamp=1191242096&oauth_token=nnch734d00sl2jdk&oauth_version=1.0&size=original", parameters);
        }
    }
}
