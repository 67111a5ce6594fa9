// Stand-in for an S3-style file store behind pre-signed links: GET and PUT on /store/<path>?signature=… read and
// write a file of the data folder; the route that hands a link out signs it for that one path.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer.Routes
{
    public static class FileStore
    {
        static readonly byte[] key = RandomNumberGenerator.GetBytes(32);

        /// <summary>A link that lets its holder GET or PUT the file at path (relative to the data folder) with no session.</summary>
        public static string SignedUrl(HttpRequest request, string path) =>
            $"{request.Scheme}://{request.Host}/store/{string.Join("/", path.Split('/').Select(Uri.EscapeDataString))}?signature={Sign(path)}";

        static string Sign(string path) => Convert.ToHexString(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(path)));

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/store/{**path}", (string path, string signature) =>
                signature != Sign(path) ? Results.StatusCode(403)
                : File.Exists(store.PathOf(path)) ? Results.Bytes(File.ReadAllBytes(store.PathOf(path))) : Results.NotFound());
            app.MapPut("/store/{**path}", async (string path, string signature, HttpRequest request) =>
            {
                if (signature != Sign(path)) return Results.StatusCode(403);
                string file = store.PathOf(path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (FileStream stream = File.Create(file)) await request.Body.CopyToAsync(stream);
                return Results.Ok();
            });
        }
    }
}
