/*
 * Wraps an image as either raw bytes or a URI; each constructor sets one and leaves the other
 * null.
 */
using System;

namespace Domain.PublishedApp;

public class ImageResource
{
    public ImageResource(byte[] data)
    {
        this.Data = data;
    }

    public ImageResource(Uri path)
    {
        this.Path = path;
    }

    public byte[] Data { get; }
    public Uri Path { get; }

    /// <summary>
    /// Yields null both for a null resource and for one built from a URI.
    /// </summary>
    public static implicit operator byte[](ImageResource resource)
    {
        return resource?.Data;
    }

    public static implicit operator ImageResource(byte[] data)
    {
        return new ImageResource(data);
    }
}
