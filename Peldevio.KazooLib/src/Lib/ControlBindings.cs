/*
 * Keeps a UI control in step with whichever room is current. ControlBinding holds that room and
 * makes every room change unbind the old one and then bind the new one. InfoBinding fills an info
 * control with title, subtitles, quality text and metadata. It does this through a chain of
 * bindings: the channel binding rebuilds the details and metadata bindings for each channel, and
 * each metadata value rebuilds the metatext binding. UnBind tears the chain down and blanks the
 * text fields.
 */
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    /// <summary>
    /// Base for bindings that attach to one room at a time; subclasses provide Bind and UnBind and
    /// callers only use SetRoom and Dispose.
    /// </summary>
    public abstract class ControlBinding : IControlBinding
    {
        /// <summary>
        /// The room currently bound, or null when nothing is bound; only SetRoom writes it.
        /// </summary>
        protected IRoomController iCurrentRoom;

        public ControlBinding()
        {
        }

        /// <summary>
        /// UnBind runs before the field changes, even when no room was bound before, so subclasses
        /// must tolerate UnBind with nothing bound. Passing null leaves the binding detached.
        /// </summary>
        public virtual void SetRoom(IRoomController aCurrentRoom)
        {
            UnBind();
            iCurrentRoom = aCurrentRoom;
            
            if (aCurrentRoom != null)
            {
                Bind(aCurrentRoom);
            }
        }
        
        protected abstract void Bind(IRoomController aCurrentRoom);
        
        protected abstract void UnBind();
        
        /// <summary>
        /// Detaching through SetRoom(null) reuses the UnBind path; when no room is set there is
        /// nothing to release and UnBind is skipped.
        /// </summary>
        public virtual void Dispose()
        {
            if (iCurrentRoom != null)
            {
                SetRoom(null);
            }
        }
    }

    /// <summary>
    /// Shows now-playing information for the bound room on an IInfoControl, which only accepts
    /// values (all members are setters).
    /// </summary>
    public class InfoBinding : ControlBinding
    {
        public interface IInfoControl
        {
            string Title { set; }
            string Subtitle1 { set; }
            string Subtitle2 { set; }
            string Quality { set; }
            IMediaMetadata Metadata { set; }
        }

        private readonly AppTab iAppTab;
        private readonly IInfoControl iInfo;

        /// <summary>
        /// Outermost binding; the other three are created from inside its callbacks and hang off
        /// it.
        /// </summary>
        private Binding<RoomChannel> iChannelBinding;
        private Binding<RoomDetails> iDetailsBinding;
        private Binding<RoomMetadata> iInfoBinding;
        private Binding<RoomMetatext> iRoomMetaTextBinding;

        public InfoBinding(AppTab aAppTab, IInfoControl aInfo)
        {
            iAppTab = aAppTab;
            iInfo = aInfo;
        }

        protected override void Bind(IRoomController aCurrentRoom)
        {
            // Each channel value throws away the previous details and metadata bindings and
            // creates new ones. Without this, bindings from an earlier channel would keep writing
            // to the control, and their callbacks would hold the old channel.
            iChannelBinding = new Binding<RoomChannel>(aCurrentRoom.Info.Channel, channel =>
            {
                if (iDetailsBinding != null)
                {
                    iDetailsBinding.Dispose();
                    iDetailsBinding = null;
                }

                if (iInfoBinding != null)
                {
                    iInfoBinding.Dispose();
                    iInfoBinding = null;
                }

                // Resets the display to just the channel name until the details and metadata
                // callbacks fill in more.
                iInfo.Title = channel.Name;
                iInfo.Subtitle1 = string.Empty;
                iInfo.Subtitle2 = string.Empty;
                iInfo.Quality = string.Empty;

                iDetailsBinding = new Binding<RoomDetails>(aCurrentRoom.Info.Details, details =>
                {
                    if (details.Enabled)
                    {
                        // A zero sample rate together with a zero bit depth gives no quality text
                        // at all, so nothing like "0 kHz" is shown. With non-zero values, for
                        // example 44100 and 16, Helper builds the text from codec, rate, depth,
                        // bit rate and the lossless flag.
                        if (details.SampleRate == 0 && details.BitDepth == 0)
                        {
                            iInfo.Quality = string.Empty;
                        }
                        else
                        {
                            iInfo.Quality = Helper.GetQualityText(details.CodecName, details.SampleRate, details.BitDepth, details.BitRate, details.Lossless);
                        }
                    }
                    else
                    {
                        iInfo.Quality = string.Empty;
                    }
                });

                // Each metadata value disposes the metatext binding from the previous metadata
                // value, because that binding's callback captured the old metadata.
                iInfoBinding = new Binding<RoomMetadata>(aCurrentRoom.Info.Metadata, metadata =>
                {
                    if (iRoomMetaTextBinding != null)
                    {
                        iRoomMetaTextBinding.Dispose();
                        iRoomMetaTextBinding = null;
                    }

                    if (metadata.Enabled)
                    {
                        Info info = Helper.GetInfo(iAppTab.Network, metadata.Metadata, null, false);
                        // When the metadata yields no title, the channel name stays as the title.
                        iInfo.Title = string.IsNullOrEmpty(info.Title) ? channel.Name : info.Title;
                        iInfo.Subtitle1 = info.Subtitle1;
                        iInfo.Subtitle2 = info.Subtitle2;
                        iInfo.Metadata = metadata.Metadata;
                    }
                    else
                    {
                        iInfo.Title = channel.Name;
                        iInfo.Subtitle1 = string.Empty;
                        iInfo.Subtitle2 = string.Empty;
                        iInfo.Metadata = null;
                    }

                    // Metatext only overrides the two subtitles, and only when it is enabled. It
                    // is passed to Helper along with the current metadata when that is enabled, so
                    // both can contribute to the result.
                    iRoomMetaTextBinding = new Binding<RoomMetatext>(aCurrentRoom.Info.Metatext, metatext =>
                    {
                        if (metatext.Enabled)
                        {
                            Info info = Helper.GetInfo(iAppTab.Network, metadata.Enabled ? metadata.Metadata : null, metatext.Metatext, false);
                            iInfo.Subtitle1 = info.Subtitle1;
                            iInfo.Subtitle2 = info.Subtitle2;
                        }
                    });
                });
            });
        }

        /// <summary>
        /// Inner bindings are disposed before the channel binding that created them. The control is
        /// then blanked, so a detached binding shows no stale text.
        /// </summary>
        protected override void UnBind()
        {
            if (iInfoBinding != null)
            {
                iInfoBinding.Dispose();
                iInfoBinding = null;
            }

            if (iRoomMetaTextBinding != null)
            {
                iRoomMetaTextBinding.Dispose();
                iRoomMetaTextBinding = null;
            }

            if (iChannelBinding != null)
            {
                iChannelBinding.Dispose();
                iChannelBinding = null;
            }

            if (iDetailsBinding != null)
            {
                iDetailsBinding.Dispose();
                iDetailsBinding = null;
            }

            iInfo.Title = string.Empty;
            iInfo.Subtitle1 = string.Empty;
            iInfo.Subtitle2 = string.Empty;
            iInfo.Quality = string.Empty;
        }
    }
}
