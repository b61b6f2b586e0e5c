using System;

namespace Ixvalin.WebApi
{
    /// <summary>
    /// The signed-in user as the server issues it.
    /// </summary>
    public class PrivateUserData
    {
        public DateTime expiration;
        public string token;
        public int uuid;
        public string name;
        public string email;
    }

    public class PublicAlbumData
    {
        public int auid;
        public string name;
        public int uuid;
        public DateTime created;
        public string thumb;
        public int @public;
    }

    /// <summary>
    /// The album as its owner sees it.
    /// </summary>
    public class PrivateAlbumData : PublicAlbumData
    {
        public int draft;
    }

    public class PublicImageData
    {
        public int iuid;
        public string name;
        /// <summary>The content shown on the image and its options, as JSON text.</summary>
        public string json;
        public string src;
        /// <summary>The recognition target's id.</summary>
        public string vuid;
        public int auid;
    }

    /// <summary>
    /// The image as its owner sees it.
    /// </summary>
    public class PrivateImageData : PublicImageData
    {
        public int usage;
        public int allowance;
        public int marked;
        public bool published;
    }

    /// <summary>
    /// An image that matched a recognised target, with its album.
    /// </summary>
    public class ImageSearchData
    {
        public PublicAlbumData album;
        public PublicImageData image;
    }
}

namespace Ixvalin.WebApi
{
    /// <summary>
    /// An image the signed-in user bookmarked.
    /// </summary>
    public class BookmarkData
    {
        public int buid;
        public int iuid;
        public string name;
    }
}
