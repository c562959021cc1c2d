/*
 * Drives an image control from the current room's channel and metadata. Bind sets up a channel
 * binding whose callback shows channel artwork or the default, then rebuilds a metadata binding
 * that prefers the track's artwork URI and otherwise falls back to the channel's artwork. Each
 * nested binding is disposed and recreated whenever its parent fires, so only one metadata binding
 * and one metatext binding exist at a time. UnBind tears all three down and hides the image, and
 * the constructor also starts it hidden.
 */
using System;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    // A Binding class to monitor room / metadata / channel / metatext and set the artwork in the 
    // iImageControl according to the information.
    public class ArtworkBinding : ControlBinding
    {
        private readonly AppTab iAppTab;
        private readonly IImageControl iImageControl;
        private readonly string iArtworkDefault;
        /// <summary>
        /// Size limit passed to Helper.GetArtwork when track artwork is resolved.
        /// </summary>
        private readonly uint iMaxSize;

        private Binding<RoomMetadata> iInfoBinding;
        private Binding<RoomChannel> iChannelBinding;
        private Binding<RoomMetatext> iRoomMetaTextBinding;

        public ArtworkBinding(AppTab aAppTab, IImageControl aImageControl, string aArtworkDefault, uint aMaxSize)
        {
            iAppTab = aAppTab;
            iImageControl = aImageControl;
            iImageControl.Visible = false;
            iArtworkDefault = aArtworkDefault; 
            iMaxSize = aMaxSize; 
        }

        /// <summary>
        /// Each binding is disposed only if it exists and is then cleared, so calling this twice,
        /// or before Bind, does nothing beyond hiding the image.
        /// </summary>
        protected override void UnBind()
        {
            if(iChannelBinding != null)
            {
                iChannelBinding.Dispose();
                iChannelBinding = null;
            }
                
            if (iInfoBinding != null)
            {
                iInfoBinding.Dispose();
                iInfoBinding = null;
            }

            if(iRoomMetaTextBinding != null)
            {
                iRoomMetaTextBinding.Dispose();
                iRoomMetaTextBinding = null; 
            }

            iImageControl.Visible = false;
        }

    
        protected override void Bind(IRoomController aCurrentRoom)
        {
            iChannelBinding = new Binding<RoomChannel>(aCurrentRoom.Info.Channel, channel =>
            {
                // The metadata binding captures this channel value for its fallback, so it is
                // rebuilt on every channel change; disposing it first keeps the old one from
                // firing with a stale channel.
                if (iInfoBinding != null)
                {
                    iInfoBinding.Dispose();
                    iInfoBinding = null;
                }

                if (channel.Enabled)
                {
                    SetChannelArtwork(channel);
                }
                else
                {
                    SetImageUri(iArtworkDefault);
                }

                iInfoBinding = new Binding<RoomMetadata>(aCurrentRoom.Info.Metadata, metadata =>
                {
                    if(iRoomMetaTextBinding != null)
                    {
                        iRoomMetaTextBinding.Dispose(); 
                        iRoomMetaTextBinding = null; 
                    }

                    if (metadata.Enabled)
                    {
                        var info = Helper.GetInfo(iAppTab.Network, metadata.Metadata, null, false);

                        // Helper.GetArtwork is asked only when the metadata carries an artwork
                        // URI; an empty URI falls back to the channel image rather than to the
                        // default.
                        if (!string.IsNullOrEmpty(info.ArtworkUri))
                        {
                            var artworkUri = Helper.GetArtwork(iAppTab.Network, iAppTab.Log, metadata.Metadata, iMaxSize, iArtworkDefault);
                            SetImageUri(artworkUri);
                        }
                        else
                        {
                            // Fall back to the channel's artwork
                            SetChannelArtwork(channel);
                        }
                    }
                    else
                    {
                        // Fall back to the channel's artwork
                        SetChannelArtwork(channel);
                    }

                    iRoomMetaTextBinding = new Binding<RoomMetatext>(aCurrentRoom.Info.Metatext, metatext =>
                    {
                    }); 

                }); // End metadata binding
            }); // End channel binding
        }

        /// <summary>
        /// Maps the channel type to an image: Analog, Digital and Hdmi inputs get an icon chosen by
        /// channel name, Receiver gets the Songcast logo, and any other type gets the default. This
        /// is the only method that makes the image control visible.
        /// </summary>
        private void SetChannelArtwork(RoomChannel aChannel)
        {
            iImageControl.Visible = true;
            if (aChannel.Type == "Analog" || aChannel.Type == "Digital" || aChannel.Type == "Hdmi")
            {
                SetImageUri(Helper.GetInputIcon(aChannel.Name));
            }
            else if (aChannel.Type == "Receiver")
            {
                SetImageUri("img/songcast_logo.svg");
            }
            else
            {
                SetImageUri(iArtworkDefault);
            }
        }

        private void SetImageUri(string aUri)
        {
            iImageControl.Uri = aUri;
        }
    }
}
