/*
 * Wraps the media plugin to tell whether a camera can be used, and to take or pick a photo scaled
 * so that its larger side is at most the given size, 300 pixels by default.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using TalviTix.Core.Interfaces;
using System.Threading.Tasks;

namespace TalviTix.Services
{
    public class CameraService : ICameraService
    {
        public bool IsCameraAvailable => CrossMedia.Current.IsCameraAvailable;

        public bool IsTakePhotoSupported => CrossMedia.Current.IsTakePhotoSupported;

        /// <summary>
        /// With PhotoSize.MaxWidthHeight the plugin scales by the longer side: with the default of
        /// 300, a 3000×2000 shot comes back at about 300×200.
        /// </summary>
        public async Task<MediaFile> TakePhoto(int maxWidthHeight = 300)
        {
            return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                MaxWidthHeight = maxWidthHeight,
                PhotoSize = PhotoSize.MaxWidthHeight
            });
        }

        public async Task<MediaFile> PickPhoto(int maxWidthHeight = 300)
        {
            return await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                MaxWidthHeight = maxWidthHeight,
                PhotoSize = PhotoSize.MaxWidthHeight
            });
        }
    }
}
