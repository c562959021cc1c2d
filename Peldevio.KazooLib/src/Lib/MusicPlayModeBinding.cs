/*
 * Binds a repeat button and a shuffle button to the current room's music repeat and shuffle state.
 * Bind hooks both clicks and watches the music enabled flag. Each time that flag reports, the
 * repeat and shuffle bindings are torn down and, when music is enabled, recreated; they keep the
 * button highlight and the cached values current. A click sends the inverse of the cached value
 * back to the room, so the cache must hold the last reported state. UnBind undoes all of this and
 * leaves both buttons disabled.
 */
using System;
using Peldevio.KazooLib.Widgets;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
  public class MusicPlayModeBinding:ControlBinding
  {
    readonly LargeIconButtonWidget iRepeatButton;
    readonly LargeIconButtonWidget iShuffleButton;
    Binding<bool> iHasMusicEnabledBinding;
    Binding<bool> iIsShuffleBinding;
    Binding<bool> iIsRepeatBinding;
    /// <summary>
    /// Last shuffle value reported by the room; a click sends its inverse, for example a reported
    /// true leads to SetShuffle(false).
    /// </summary>
    bool iIsShuffle;
    bool iIsRepeat;

    public MusicPlayModeBinding(LargeIconButtonWidget aRepeatButton, LargeIconButtonWidget aShuffleButton)
    {
      iRepeatButton = aRepeatButton;
      iShuffleButton = aShuffleButton;
    }

    protected override void Bind (IRoomController aCurrentRoom)
    {
      iShuffleButton.Container.Vclick += ShuffleClick;
      iRepeatButton.Container.Vclick += RepeatClick;

      iHasMusicEnabledBinding = new Binding<bool> (aCurrentRoom.Music.Enabled, enabled => {
        // The old shuffle and repeat bindings are disposed first so that a repeated enabled report
        // never leaves two bindings updating the same button.
        if(iIsShuffleBinding != null)
        {
          iIsShuffleBinding.Dispose();
          iIsShuffleBinding = null;
        }

        if(iIsRepeatBinding != null)
        {
          iIsRepeatBinding.Dispose();
          iIsRepeatBinding = null;
        }

        if (enabled) {
          iShuffleButton.Container.Disabled = false;
          iRepeatButton.Container.Disabled = false;

          iIsShuffleBinding = new Binding<bool>(aCurrentRoom.Music.Shuffle, isShuffle => {
            iIsShuffle = isShuffle;

            if (isShuffle) {
              iShuffleButton.Container.AddClass ("common-text-active");
            } else {
              iShuffleButton.Container.RemoveClass ("common-text-active");
            }
          });

          iIsRepeatBinding = new Binding<bool>(aCurrentRoom.Music.Repeat, isRepeat => {
            iIsRepeat = isRepeat;

            if (isRepeat) {
              iRepeatButton.Container.AddClass ("common-text-active");
            } else {
              iRepeatButton.Container.RemoveClass ("common-text-active");
            }     
          });
        } else {
          // While music is disabled, both buttons stay disabled and the click handlers ignore
          // them.
          iShuffleButton.Container.Disabled = true;
          iRepeatButton.Container.Disabled = true;
        }
      });
    }

    protected override void UnBind()
    {
      iShuffleButton.Container.Vclick -= ShuffleClick;
      iRepeatButton.Container.Vclick -= RepeatClick;

      if (iHasMusicEnabledBinding != null) {
        iHasMusicEnabledBinding.Dispose ();
        iHasMusicEnabledBinding = null;
      }

      if(iIsShuffleBinding != null)
      {
        iIsShuffleBinding.Dispose();
        iIsShuffleBinding = null;
      }

      if(iIsRepeatBinding != null)
      {
        iIsRepeatBinding.Dispose();
        iIsRepeatBinding = null;
      }

      iShuffleButton.Container.Disabled = true;
      iRepeatButton.Container.Disabled = true;
    }

    void ShuffleClick (object sender, EventArgs args)
    {
      // The click is dropped while the button is disabled, so a toggle is only sent while music is
      // enabled.
      if(!iShuffleButton.Container.Disabled )
      {
        iCurrentRoom.Music.SetShuffle(!iIsShuffle);    
      }
    }

    void RepeatClick (object sender, EventArgs args)
    {
      if(!iRepeatButton.Container.Disabled )
      {
        iCurrentRoom.Music.SetRepeat(!iIsRepeat);    
      }
    }
  }
}
