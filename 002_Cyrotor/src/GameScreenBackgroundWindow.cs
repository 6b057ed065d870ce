/*
 * Shows a window background that is either a movie or a static image, chosen from the window's GUI
 * entry. The movie is used when the entry names a default movie and video is allowed; otherwise a
 * large texture from the same entry is shown. Playback is paused when the window finishes hiding
 * and resumed when it starts showing.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GameScreenBackgroundWindow : GuiWindow
{
    // Fields
    public AgePrimitiveImage FallbackBackground;
    public AgePrimitiveAVProMovie AVProMovie;

    // Methods

    protected override IEnumerator Load()
    {
        yield return base.Load();
        // The GUI entry is looked up by this runtime type's full name, so a subclass needs its own
        // entry.
        WindowGuiElement entry = Gui.GetGuiElement(((StaticString)base.GetType().ToString())) as WindowGuiElement;
        Gui.AssertNotNull(entry);
        string movieName = string.Empty;
        if (entry.Movies != null)
        {
            movieName = entry.Movies[Gui.MovieType.Default];
        }
        // Falls back to the image when the no-video command-line flag is set or no movie name was
        // found, including an entry without movies.
        if (EndlessSpace2Application.CommandLineArguments.NoVideo || string.IsNullOrEmpty(movieName))
        {
            this.FallbackBackground.Visible = true;
            this.AVProMovie.AgeTransform.Visible = false;
            this.FallbackBackground.Image = Gui.GetTexture(entry, Gui.ImageSize.Large, null);
        }
        else
        {
            this.AVProMovie.MovieName = movieName;
            this.FallbackBackground.Visible = false;
            this.FallbackBackground.Image = null;
            this.AVProMovie.AgeTransform.Visible = true;
        }
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        if (!EndlessSpace2Application.CommandLineArguments.NoVideo)
        {
            this.AVProMovie.PauseMovie();
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        if (!EndlessSpace2Application.CommandLineArguments.NoVideo)
        {
            this.AVProMovie.ResumeMovie();
        }
    }
}
