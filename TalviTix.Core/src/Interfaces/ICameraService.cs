/*
 * Declares checks for camera availability and async photo capture or gallery picking, each
 * yielding a MediaFile.
 */
using Plugin.Media.Abstractions;
using System.Threading.Tasks;

namespace TalviTix.Core.Interfaces
{
    public interface ICameraService
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }

        Task<MediaFile> TakePhoto(int maxWidthHeight = 300);
        Task<MediaFile> PickPhoto(int maxWidthHeight = 300);
    }
}
