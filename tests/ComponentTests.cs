using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The scene components and the game's own components, run by the engine stand-in.
/// </summary>
public class ComponentTests : IDisposable
{
    private readonly System.IO.StringWriter log = new System.IO.StringWriter();

    public ComponentTests()
    {
        // Engine state is static and would otherwise carry over from the previous test.
        Engine.Shutdown();
        Engine.Errors.Clear();
        // Debug writes to standard error, so this captures every log line for the asserts.
        Console.SetError(log);
    }

    public void Dispose()
    {
        // Axes are not cleared at the end of a frame, so a test's held axes would leak into the
        // next test.
        Input.Axes.Clear();
    }

    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    private static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.001f, "expected " + expected + " but was " + actual);
    }

    [Fact]
    public void CharacterWalksWithTheAxesAndFallsUntilGrounded()
    {
        var character = new GameObject("Character");
        character.transform.position = new Vector3(0, 1, 0);
        character.AddComponent<CharacterController>();
        character.AddComponent<KeyboardMovesCharacter>();
        Input.Axes["Horizontal"] = 1;
        Input.Axes["Vertical"] = 1;
        Frames(1);
        // Diagonal input at speed 3 is scaled by 1/√2 on each axis: 3 × (1/60) / 1.414 ≈ 0.0354
        // per frame.
        var step = 3f * Time.deltaTime / (float)Math.Sqrt(2);
        AssertNear(new Vector3(step, 1 - 9.81f * Time.deltaTime, step), character.transform.position);
        Frames(60);
        // After 61 frames of falling the character is clamped to exactly 0 and grounded, while the
        // horizontal steps keep adding up.
        Assert.Equal(0, character.transform.position.y);
        Assert.True(character.GetComponent<CharacterController>().isGrounded);
        AssertNear(new Vector3(61 * step, 0, 61 * step), character.transform.position);
    }

    [Fact]
    public void RotateAroundMovesAlongTheSphere()
    {
        var orbiting = new GameObject("Moon").AddComponent<RotateAround>();
        orbiting.sphericalPosition = new Spherical(2, 90, 0);
        Frames(60);
        // After 60 frames, one second, the expected elevation is one degree: 1 × π / 180 ≈ 0.01745
        // radians.
        var elevation = 60 * Time.deltaTime / 180f * Mathf.PI;
        AssertNear(new Vector3(0, 2 * Mathf.Sin(elevation), 2 * Mathf.Cos(elevation)), orbiting.transform.position);
        AssertNear(new Vector3(0, 1, 0), new Vector3(1, 0, 90).SphericalToCartesian());
    }

    [Fact]
    public void LookAtTurnsToItsTarget()
    {
        var target = new GameObject("Target");
        target.transform.position = new Vector3(0, 3, 4);
        var watcher = new GameObject("Watcher").AddComponent<LookAt>();
        Harness.Set(watcher, "lookAt", target.transform);
        Frames(1);
        // The target offset (0, 3, 4) has length 5, so the unit forward is (0, 0.6, 0.8).
        AssertNear(new Vector3(0, 0.6f, 0.8f), watcher.transform.forward);
    }

    [Fact]
    public void TriggerNeedsIsTriggerAndRunsItsActions()
    {
        new GameObject("Wrong").AddComponent<Collider>().gameObject.AddComponent<Trigger>();
        Assert.Contains(Engine.Errors, e => e.Message == "Collider attached to trigger must have isTrigger selected.");

        var door = new GameObject("Door");
        // Door and hinge stay inactive until their fields are set, and are activated afterwards.
        door.SetActive(false);
        door.AddComponent<Collider>().isTrigger = true;
        var trigger = door.AddComponent<Trigger>();
        var hinge = new GameObject("Hinge");
        hinge.SetActive(false);
        var animator = hinge.AddComponent<Animator>();
        var open = hinge.AddComponent<AnimatorAction>();
        foreach (var (field, value) in new (string, object)[] { ("trigger", trigger), ("onTriggerEnter", true), ("onTriggerExit", true), ("boolName", "Open") })
        {
            Harness.Set(open, field, value);
        }
        var creak = hinge.AddComponent<SoundAction>();
        foreach (var (field, value) in new (string, object)[] { ("trigger", trigger), ("onTriggerEnter", true), ("sound", Resources.Load<AudioClip>("sounds/paper1")) })
        {
            Harness.Set(creak, field, value);
        }
        door.SetActive(true);
        hinge.SetActive(true);
        door.SendMessage("OnTriggerEnter", door.GetComponent<Collider>());
        Assert.True(animator.GetBool("Open"));
        Assert.Single(Engine.Scene, t => t.name == "Sound paper1");
        door.SendMessage("OnTriggerExit", door.GetComponent<Collider>());
        Assert.False(animator.GetBool("Open"));
        // The sound action reacts only on enter, so the exit adds no second sound.
        Assert.Single(Engine.Scene, t => t.name == "Sound paper1");
    }

    [Fact]
    public void JobRunsOnAWorkerThreadAndLogsWhenDone()
    {
        var job = new Job { InData = new float[] { 0, 0 } };
        job.Start();
        Assert.DoesNotContain("Results(", log.ToString());
        while (!job.Update())
        {
            Thread.Sleep(20);
        }
        Assert.Contains("Results(0): ", log.ToString());
        Assert.Contains("Results(1): ", log.ToString());
    }

    [Theory]
    [InlineData(WidthHeight.Width, 200f, -1f)]
    [InlineData(WidthHeight.Height, -1f, 600f)]
    public void FullWidthSizesFromTheSpriteAspect(WidthHeight mode, float height, float width)
    {
        var picture = new GameObject("Picture");
        picture.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 300);
        picture.AddComponent<Image>().sprite = Sprite.Create(new Texture2D(200, 100), new Rect(0, 0, 200, 100), Vector2.zero);
        var layout = picture.AddComponent<LayoutElement>();
        // The rect is 400 × 300 and the sprite 200 × 100, aspect 2: by width the height is 400 / 2
        // = 200; by height the width is 300 × 2 = 600.
        picture.AddComponent<FullWidth>().Wh = mode;
        Frames(4);
        Assert.Equal(height, layout.preferredHeight);
        Assert.Equal(width, layout.preferredWidth);
        Assert.Equal(3, picture.GetComponent<FullWidth>().TimesTheSame);
        picture.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 600);
        // A new rect size alone leaves the preferred size as it was; a new square sprite gives 800
        // or 600.
        Frames(1);
        Assert.Equal(height, layout.preferredHeight);
        picture.GetComponent<Image>().sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), Vector2.zero);
        Frames(1);
        Assert.Equal(mode == WidthHeight.Width ? 800 : 600, mode == WidthHeight.Width ? layout.preferredHeight : layout.preferredWidth);
    }

    [Fact]
    public void SlowlyMuteAudioSourceFadesAndRemovesItself()
    {
        var music = new GameObject("Music").AddComponent<AudioSource>();
        music.gameObject.AddComponent<SlowlyMuteAudioSource>().Prepare(false, 1f);
        Frames(60);
        Assert.InRange(music.volume, 0.49f, 0.51f);
        Frames(61);
        Assert.Null(music.GetComponent<SlowlyMuteAudioSource>());
    }
}
