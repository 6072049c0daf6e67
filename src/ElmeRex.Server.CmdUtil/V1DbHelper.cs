/*
 * Loads records from encrypted, tab-separated data files in one folder and turns them into
 * secure-object and video-complex models. Each Read method builds its file path under the data
 * folder and passes it to DecryptAndReadLines. That method reads the whole file, has the nested
 * Decrypter turn it into UTF-8 text, and splits the text into lines. The Read method then maps
 * each line's fields by position into a model marked active. One Decrypter is made per helper and
 * reused, and it holds no per-call state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using ElmeRex.Context.Models;

namespace ElmeRex.Server.CmdUtil {
    public class V1DbHelper {
        readonly string _dataPath;
        readonly Decrypter _decrypter;

        public V1DbHelper(string dataPath) {
            _dataPath = dataPath;
            _decrypter = new Decrypter();
        }

        /// <summary>
        /// Each line needs an id and a name separated by a tab. A non-numeric id makes
        /// Convert.ToInt32 throw FormatException, and a line with no tab throws
        /// IndexOutOfRangeException.
        /// </summary>
        public IEnumerable<SecureObjectModel> ReadSecureObjects() {
            var filepath = Path.Combine(this._dataPath, "observable_objects.dat");
            var lines = DecryptAndReadLines(filepath);
            var result = new List<SecureObjectModel>();

            foreach (var line in lines) {
                var pts = line.Split('\t');
                result.Add(new SecureObjectModel {
                    Id = Convert.ToInt32(pts[0]),
                    IsActive = true,
                    Name = pts[1]
                });
            }

            return result;
        }

        public IEnumerable<PiranVideoComplexModel> ReadPiranVideoComplexes() {
            var filepath = Path.Combine(this._dataPath, "video_complexes.dat");
            var lines = DecryptAndReadLines(filepath);
            var result = new List<PiranVideoComplexModel>();

            foreach (var line in lines) {
                var pts = line.Split('\t');
                // Fields are read by position: 0 id, 1 name, 2 camera IP, 3 controller IP, 4
                // secure object id, 5 gateway, 6 net mask. A line therefore needs seven fields,
                // and a fifth field of 3 links the complex to secure object 3.
                result.Add(new PiranVideoComplexModel {
                    CameraIp = pts[2],
                    ControllerGateway = pts[5],
                    ControllerIp = pts[3],
                    ControllerNetMask = pts[6],
                    Id = Convert.ToInt32(pts[0]),
                    IsActive = true,
                    Name = pts[1],
                    SecureObjectId = Convert.ToInt32(pts[4]),
                    VideoComplexTypeId = (int)VideoComplexTypeEnum.Piran
                });
            }

            return result;
        }

        public IEnumerable<BspVideoComplexModel> ReadBspVideoComplexes() {
            var filepath = Path.Combine(this._dataPath, "bsp_complexes.dat");
            var lines = DecryptAndReadLines(filepath);
            var result = new List<BspVideoComplexModel>();

            foreach (var line in lines) {
                var pts = line.Split('\t');
                // Here the secure object id sits at position 3, right after the camera IP, so four
                // fields are enough.
                result.Add(new BspVideoComplexModel {
                    CameraIp = pts[2],
                    Id = Convert.ToInt32(pts[0]),
                    IsActive = true,
                    Name = pts[1],
                    SecureObjectId = Convert.ToInt32(pts[3]),
                    VideoComplexTypeId = (int)VideoComplexTypeEnum.Bsp
                });
            }

            return result;
        }

        public string[] DecryptAndReadLines(string path) {
            // A missing file is not an error, because the empty array makes each Read method
            // return an empty list.
            if (!File.Exists(path)) {
                return new string[0];
            }

            byte[] bytes;
            using (var fs = File.OpenRead(path)) {
                bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
            }
            // The text is split on '\n' only, and RemoveEmptyEntries drops blank lines, including
            // the empty piece after a trailing newline.
            return _decrypter.Decrypt(bytes).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        class Decrypter {
            string key;
            string iv;

            public Decrypter() {
                // Key and IV are eight bytes each, the size DES requires. They are stored as
                // strings and turned back into bytes in Decrypt.
                key = System.Text.Encoding.ASCII.GetString(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                iv = System.Text.Encoding.ASCII.GetString(new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 });
            }

            public string Decrypt(byte[] cryptText) {
                string result = null;
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider()) {
                    des.Key = System.Text.Encoding.UTF8.GetBytes(key);
                    des.IV = System.Text.Encoding.UTF8.GetBytes(iv);

                    ICryptoTransform decryptor = des.CreateDecryptor(des.Key, des.IV);
                    // The CryptoStream decrypts as the reader pulls bytes, and the default PKCS7
                    // padding is stripped at the end of the stream. A wrong key or a damaged file
                    // can make ReadToEnd throw CryptographicException.
                    using (MemoryStream ms = new MemoryStream(cryptText))
                    using (CryptoStream decryptionStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    using (StreamReader sr = new StreamReader(decryptionStream, System.Text.Encoding.UTF8))
                        result = sr.ReadToEnd();
                }

                return result;
            }
        }
    }
}
