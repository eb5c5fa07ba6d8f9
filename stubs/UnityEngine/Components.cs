// Stand-in for Unity's camera, rendering, audio, animation and particle components: data holders the scripts and host read.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Camera : Behaviour
{
    public static Camera main => EngineHost.Find(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

    public float fieldOfView { get; set; } = 60f;

    /// <summary>
    /// The ray starts at the camera's position. Unity starts it on the near clip plane, so origins
    /// differ by the near-plane distance along the ray.
    /// </summary>
    public Ray ScreenPointToRay(Vector3 pos)
    {
        var h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        var d = new Vector3((2f * pos.x / Screen.width - 1f) * h * Screen.width / Screen.height, (2f * pos.y / Screen.height - 1f) * h, 1f);
        return new Ray(transform.position, transform.TransformDirection(d));
    }
}

[RequireComponent(typeof(RectTransform))]
public class Canvas : Behaviour
{
    // Screen Space - Camera: the camera that gives pointer events on this canvas their event camera (the host reads it).
    public Camera worldCamera { get; set; }
}

public class CanvasGroup : Component
{
    public float alpha { get; set; } = 1f;
    public bool blocksRaycasts { get; set; } = true;
    public bool interactable { get; set; } = true;
}

public class Light : Behaviour { }

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
}

public class MeshRenderer : Renderer { }
public class MeshFilter : Component { }
public class Sprite : Object { }

public class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
}

public class ParticleSystem : Component
{
    /// <summary>
    /// This stays true once Play is called. Unity clears it when Stop is called or when a
    /// non-looping system finishes.
    /// </summary>
    public bool isPlaying { get; private set; }

    public void Play() => isPlaying = true;
}

public struct AnimatorStateInfo { }

public abstract class StateMachineBehaviour : Object
{
    public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
}

public class Animator : Behaviour
{
    readonly List<StateMachineBehaviour> _behaviours = new();

    public float speed { get; set; } = 1f;
    public string lastTrigger { get; private set; }

    public void AddBehaviour(StateMachineBehaviour behaviour) => _behaviours.Add(behaviour);

    // Each trigger leads to the state of its name, whose behaviours hear it entered.
    public void SetTrigger(string name)
    {
        // Every added behaviour hears OnStateEnter at once, inside this call, with layer 0. Unity
        // changes states during the animator's own update and notifies only the entered state's
        // behaviours.
        lastTrigger = name;
        foreach (var b in _behaviours.ToList())
        {
            b.OnStateEnter(this, default, 0);
        }
    }
}

public class AudioClip : Object
{
    public float length { get; private set; }

    public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
}

public class AudioSource : Behaviour
{
    float _start;
    bool _playing;

    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public bool playOnAwake { get; set; } = true;
    public bool loop { get; set; }
    public bool isPlaying => _playing && clip != null && (loop || Time.time - _start < clip.length);

    public void Play()
    {
        _playing = true;
        _start = Time.time;
    }

    public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
    {
        var go = new GameObject("One shot audio");
        go.transform.position = position;
        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.Play();
        Object.Destroy(go, clip.length);
    }
}

public static class AudioListener
{
    public static float volume { get; set; } = 1f;
}
