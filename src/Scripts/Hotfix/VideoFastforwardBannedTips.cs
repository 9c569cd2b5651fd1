/*
 * Shows a tip component with its show animation, then hides it with the hide animation after a
 * fixed timer delay; each repeated Show call restarts that delay.
 */
using FairyGUI;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
  public class VideoFastforwardBannedTips
  {
    public GComponent component => mComponent;

    private GComponent mComponent = null;

    private Transition showAnim;
    private Transition hideAnim;

    private FSTimer timer = null;

    public VideoFastforwardBannedTips(GComponent component)
    {
      // With a null component the instance stays inert, since every method returns early when
      // mComponent is null.
      if (component == null)
        return;

      mComponent = component;

      showAnim = component.GetTransition("show");
      hideAnim = component.GetTransition("hide");
    }

    public void Hide(bool immediately = true)
    {
      if (mComponent == null)
        return;

      FSTimer.Cancel(ref timer);

      showAnim.Stop();

      if (immediately)
        mComponent.visible = false;
      else if (IsShowing)
        hideAnim.Play(() => mComponent.visible = false);
    }

    public void Show()
    {
      if (mComponent == null)
        return;

      // Stopping with completion runs a pending hide callback, which makes the component
      // invisible, so the show animation below replays.
      hideAnim.Stop(true, true);

      if (IsShowing == false)
      {
        mComponent.visible = true;
        showAnim.Play();
      }

      HideLater();
    }

    public bool IsShowing => mComponent != null && mComponent.visible;

    private void HideLater()
    {
      FSTimer.Cancel(ref timer);

      timer = FSTimer.CreateEx(1000, t =>
      {
        // Clears the field only if no newer timer has replaced this one.
        if (t == timer)
          timer = null;

        if (!t.canceled)
          Hide(false);
      });
    }
  }
}
