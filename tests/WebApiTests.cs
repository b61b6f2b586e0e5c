/*
 * xUnit tests that drive web requests to completion with Runner.Await and check their results
 * against what the test Server returns. Tokens from Server.IssueToken carry a user id and an
 * expiry, and they decide which data shape or error comes back. The thumbnail test instead polls
 * frames through Until and Frames, and the cache test disposes the Server partway through.
 */
using System;

using Ixvalin.ComponentModel;
using Ixvalin.Networking.Policy;
using Ixvalin.WebApi;

using UnityEngine;

using Xunit;

namespace Tests
{
    public class WebApiTests : AppTest
    {
        [Fact]
        public void GetAlbumGivesPublicOrOwnersShapeOrNotFound()
        {
            using (var request = new GetAlbum(1))
            {
                // Await returns only once the request has finished, so the assertions below see
                // its final state.
                Runner.Await(request);
                Assert.True(request.Complete);
                Assert.Equal("City Walk", request.AlbumData.name);
                Assert.IsNotType<PrivateAlbumData>(request.AlbumData);
            }
            // A token for user 1 that is valid for one more day turns the same album into the
            // PrivateAlbumData shape.
            using (var request = new GetAlbum(1, Server.IssueToken(1, DateTime.UtcNow.AddDays(1))))
            {
                Runner.Await(request);
                Assert.IsType<PrivateAlbumData>(request.AlbumData);
            }
            // Album 3 requested with user 1's token is expected to end with a response error, not
            // NotFound.
            using (var request = new GetAlbum(3, Server.IssueToken(1, DateTime.UtcNow.AddDays(1))))
            {
                Runner.Await(request);
                Assert.Equal("Invalid response", request.ErrorString);
            }
            using (var request = new GetAlbum(99))
            {
                Runner.Await(request);
                // Complete is true here even though the request failed, so it marks a finished
                // request rather than a successful one.
                Assert.True(request.Complete);
                Assert.Equal(GetAlbum.ErrorCode.NotFound, request.Error);
                Assert.Equal("Album not found", request.ErrorString);
                Assert.Null(request.AlbumData);
            }
        }

        [Fact]
        public void GetImageGivesOwnersShapeAndTokenExpired()
        {
            using (var request = new GetImage(1, Server.IssueToken(1, DateTime.UtcNow.AddDays(1))))
            {
                Runner.Await(request);
                Assert.Equal("target-bridge", request.ImageData.vuid);
                Assert.IsType<PrivateImageData>(request.ImageData);
            }
            using (var request = new GetImage(4, Server.IssueToken(1, DateTime.UtcNow.AddDays(1))))
            {
                Runner.Await(request);
                Assert.Equal("Invalid response", request.ErrorString);
            }
            // AddDays(-1) issues a token that has already expired, so the request should end with
            // TokenExpired and no data.
            using (var request = new GetImage(1, Server.IssueToken(1, DateTime.UtcNow.AddDays(-1))))
            {
                Runner.Await(request);
                Assert.Equal(GetImage.ErrorCode.TokenExpired, request.Error);
                Assert.Null(request.ImageData);
            }
        }

        [Fact]
        public void AlbumThumbDownloadsAndAFailedOneKeepsTheTexture()
        {
            var album = new GameObject("album").AddComponent<AlbumViewModel>();
            var search = new ImageSearchData { album = new PublicAlbumData { thumb = "https://files.arservice.example/files/album-1-320x240.png" } };
            album.Search = search;
            // Poll frames until the first thumbnail has downloaded and been assigned.
            Until(delegate { return album.ThumbTexture != null; });

            var thumb = album.ThumbTexture;
            album.Search = new ImageSearchData { album = new PublicAlbumData { thumb = "https://files.arservice.example/files/missing.wav" } };
            // The wait and extra frames give the failing download time to finish, and Same checks
            // that the earlier texture instance was kept.
            System.Threading.Thread.Sleep(300);
            Frames(3);
            Assert.Same(thumb, album.ThumbTexture);
        }

        [Fact]
        public void CachedDownloadIsServedFromItsFile()
        {
            var url = "https://files.arservice.example/files/night-640x480.png";
            using (var www = new WWW(url, true))
            {
                Runner.Await(www);
                Assert.Null(www.error);
            }
            // Once the server is disposed, a successful cached request can only be served from the
            // file saved by the first download.
            Server.Dispose();
            using (var www = new WWW(url, true))
            {
                Runner.Await(www);
                Assert.Equal(480, www.texture.height);
            }
            // With the flag false and no server, the request must fail.
            using (var www = new WWW(url, false))
            {
                Runner.Await(www);
                Assert.NotNull(www.error);
            }
        }
    }
}
