// The start's part of the engine: it opens the first scene and takes the player's input as typed
// commands (shared/HOST.md, "The start").
using System;
using System.Globalization;
using System.Linq;
using Cinemachine;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    // The Launcher, or a scene with a QuickLauncher in front of it
    public static void Start(string pScene = null)
    {
        // Scenes.Register hands SceneManager the Launcher, Hub and GreenHill builders, so it must
        // run before the first load; passing pScene marks that scene to get a QuickLauncher when
        // it is built.
        Scenes.Register(pScene);
        SceneManager.LoadScene(pScene ?? "Launcher");
        Engine.Frame();
    }

    public static void Do(string pLine)
    {
        // Empty entries are dropped, so doubled spaces make no empty words; a blank or all-space
        // line gives no words and does nothing.
        string[] vWords = pLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (vWords.Length == 0)
            return;
        // The words after the command, joined by single spaces: "click Play   Online" gives "Play
        // Online", the name and label of a launcher button.
        string vRest = string.Join(' ', vWords.Skip(1));
        try
        {
            switch (vWords[0])
            {
                case "click":
                    Click(vRest);
                    break;
                case "type":
                    // The text is every word after the field name, so "type Name Blue Sky" sets
                    // "Blue Sky"; an unknown name gives null here, and the NullReferenceException
                    // is reported as not understood.
                    Find<TMP_InputField>(vWords[1]).text = string.Join(' ', vWords.Skip(2));
                    break;
                case "hold":
                    Input.Set(vWords[1], Number(vWords[2]));
                    break;
                case "wait":
                    Engine.Run(Number(vWords[1]));
                    break;
                case "show":
                    Show();
                    break;
                // The guards read vWords[1], so a bare "remote" throws IndexOutOfRangeException
                // and is not understood, while an unknown subcommand falls through to the usage
                // line.
                case "remote" when vWords[1] == "room":
                    // PLAYERS and MAX are parsed as floats and truncated, so "3.9" gives 3; SCENE
                    // is optional and ElementAtOrDefault gives null without it.
                    GameServer.RemoteRoom(vWords[2], (int)Number(vWords[3]), (int)Number(vWords[4]), vWords.ElementAtOrDefault(5));
                    break;
                case "remote" when vWords[1] == "join":
                    GameServer.RemoteJoin();
                    break;
                case "remote" when vWords[1] == "result":
                    GameServer.RemoteResult(vWords.Length > 2 ? Number(vWords[2]) : null);
                    break;
                case "remote" when vWords[1] == "leave":
                    GameServer.RemoteLeave();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("Commands: click NAME, type NAME TEXT, hold INPUT VALUE, wait SECONDS, show, remote room NAME PLAYERS MAX [SCENE], remote join, remote result [SECONDS], remote leave, quit");
                    break;
            }
        }
        catch (Exception vException) when (vException is IndexOutOfRangeException or FormatException or NullReferenceException)
        {
            // Reached only for missing words, unparsable numbers and unknown names; any other
            // exception leaves Do.
            Console.WriteLine("Not understood: " + pLine);
        }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under every machine locale; text that is no
    /// number throws FormatException, which Do catches.
    /// </summary>
    static float Number(string pText) => float.Parse(pText, CultureInfo.InvariantCulture);

    // An active object by name
    public static T Find<T>(string pName) where T : Component => Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.name == pName);

    /// <summary>
    /// Returns the shown text of TextMeshPro text, legacy UI text and input fields, and null for
    /// every other component; Show and Click both take null to mean no text.
    /// </summary>
    static string TextOf(Component pComponent) => pComponent switch
    {
        TMP_Text vText => vText.text,
        Text vText => vText.text,
        TMP_InputField vField => vField.text,
        _ => null
    };

    // Clicks the active UI object named so, or showing that text, unless a raycast filter on it says no
    static void Click(string pName)
    {
        // Candidates come in FindObjectsOfType order and the first match wins, so of two objects
        // with the same name only one is clicked.
        foreach (MonoBehaviour vTarget in Object.FindObjectsOfType<MonoBehaviour>().Where(m => m is Button || m is IPointerClickHandler))
        {
            GameObject vObject = vTarget.gameObject;
            // A target matches by its own name, or when a component that Engine.Components returns
            // for it is active and shows exactly pName.
            if (vObject.name != pName && !Engine.Components<Component>(vObject).Any(c => c.gameObject.activeInHierarchy && TextOf(c) == pName))
                continue;
            // The filter is asked about a zero point with no camera; one refusal skips this target
            // and the search goes on.
            if (Engine.Components<ICanvasRaycastFilter>(vObject).Any(f => !f.IsRaycastLocationValid(new Vector2(), null)))
                continue;
            if (vTarget is Button vButton)
                vButton.onClick.Invoke();
            else
                ((IPointerClickHandler)vTarget).OnPointerClick(new PointerEventData());
            // At most one target is clicked per command.
            return;
        }
        Console.WriteLine("Nothing to click: " + pName);
    }

    // A material's colour, with its emission colour and texture where set
    static string Look(Material pMaterial)
    {
        // Black emission counts as unset and is left out; the texture part needs a non-null
        // mainTexture, so a plain material gives only ", " and its colour.
        Color vEmission = pMaterial.GetColor("_EmissionColor");
        return $", {pMaterial.color}" + (vEmission.Equals(Color.black) ? "" : $" emission {vEmission}") + (pMaterial.mainTexture ? " texture " + pMaterial.mainTexture.name : "");
    }

    static void Show()
    {
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        CinemachineVirtualCamera vLive = CinemachineVirtualCamera.Live;
        // Live may be null, and then the ?. operators leave the name and field of view empty
        // instead of throwing.
        Console.WriteLine($"Camera: {vLive?.gameObject.name}, field of view {vLive?.m_Lens.FieldOfView}");
        foreach (Renderer vRenderer in Object.FindObjectsOfType<Renderer>())
            Console.WriteLine($"  {vRenderer.gameObject.name} at {vRenderer.transform.position}" + string.Concat(vRenderer.sharedMaterials.Select(Look)));
        foreach (ParticleSystem vSystem in Object.FindObjectsOfType<ParticleSystem>().Where(p => p.isPlaying))
            Console.WriteLine("  particles " + vSystem.gameObject.name);
        foreach (Component vText in Object.FindObjectsOfType<Component>().Where(c => TextOf(c) != null))
            Console.WriteLine($"  text {vText.gameObject.name}: {TextOf(vText)}");
        foreach (Image vImage in Object.FindObjectsOfType<Image>())
            Console.WriteLine($"  image {vImage.gameObject.name}: fill {vImage.fillAmount:F2}, {vImage.color}");
    }
}
