/*
 * Builds one GameObject as a test fixture, holding a CSV reader fed two stories, a variable store,
 * the program logic, visuals, audio, a linked notify sender and receiver, saving, achievements,
 * ending and halt modules. Tests drive it with run, seconds, click, press and axis, and each of
 * these steps Player.Frame. Results are read back from the logic's run state, the variable store
 * and the draw calls kept in GUI.drawn. Player, Input and GUI are reached through static members
 * that every Scene shares, so parallel test runs are turned off for the assembly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game object with the components a scene holds, built as example/ builds it, with the story
/// "main" (and "other") given as text; lines are padded to the header's ten columns.
/// </summary>
class Scene
{
    /// <summary>
    /// Ten columns means nine separators, and story pads every body line up to nine pipes.
    /// </summary>
    const string header = "lbl|cmd|arg0|arg1|arg2|arg3|text_en|spk_en|text_nl|spk_nl\n";
    /// <summary>
    /// A single shared instance, so focused() can match the choice style's background by reference.
    /// </summary>
    public static readonly Texture focus = new Texture { name = "focus" };

    public readonly GameObject game;
    public readonly varDB vars;
    public readonly programLogistics logistics;
    public readonly visualsNovel visuals;
    public readonly audioBase sound;
    public readonly DHOptionsSetter options;
    public readonly notifyReceiver receiver;
    public readonly saveGameHandlerBase saves;
    public readonly achievementModule achievements;

    public Scene(string main, string other = "", tickUpdateMoment mode = tickUpdateMoment.unityUpdate)
    {
        // Runs before any component is added, so each Scene starts from Player's reset state.
        Player.Reset();
        game = new GameObject("test");
        CSVReader reader = game.AddComponent<CSVReader>();
        // The asset names "main" and "other" are the filenames the start and startAt notifications
        // below refer to.
        reader.sourceFiles.Add(new TextAsset(story(main)) { name = "main" });
        reader.sourceFiles.Add(new TextAsset(story(other)) { name = "other" });
        vars = game.AddComponent<varDB>();
        logistics = game.AddComponent<programLogistics>();
        logistics.startOnUnityBoot = true;
        logistics.tickUpdateOn = mode;

        visuals = game.AddComponent<visualsNovel>();
        visuals.picList = new[] { new Texture { name = "bg" }, new Texture { name = "tall", width = 100, height = 200 } };
        visuals.setPics.Add(still(new visualsBase.picField { fadeAnim = true }, new Rect(0, 0, 100, 100)));
        // Unlike the fields built by still, this field starts at x 100 and its resting offset is
        // at x 50.
        visuals.setPics.Add(new visualsBase.picField { offset = new Rect(50, 0, 50, 100), upAnimStartOffset = new Rect(100, 0, 50, 100) });
        visuals.setTexts.Add(still(new visualsBase.txtField
        {
            defaultBlocking = true, recordText = true, buildType = visualsBase.txtField.textBuildType.perWord, maxChars = 100,
            waitPic = new Texture { name = "wait" }, waitPicField = still(new visualsBase.picField(), new Rect(90, 90, 5, 5))
        }, new Rect(0, 70, 100, 30)));
        GUIStyle choiceStyle = new GUIStyle();
        // focused() finds the drawn call whose style's normal background is this texture.
        choiceStyle.focused.background = focus;
        for (int i = 0; i < 2; i++)
            visuals.setChoices.Add(still(new visualsBase.choiceField
            {
                defaultBlocking = true, upAnimTime = 0, onClickSoundName = "click", styleBank = new visualsBase.choiceStyles { btnStyle = choiceStyle, lblStyle = choiceStyle }
            }, new Rect(20, 20, 60, 40)));
        visuals.unblockButtons.Add("next");
        visuals.itallicTextOnNoChar.Add(0);
        visuals.prevTextField = 0;
        // The button sends setName with "Menu" to target "game". The sender maps "game" to
        // receiver, and its setName entry writes the variable "who".
        visualsNovel.buttonField menuButton = still(new visualsNovel.buttonField
        {
            upAnimTime = 0, controlButtonName = "menu", hideHolder = true, suspendHolderMachine = true,
            notifications = new List<visualsNovel.buttonField.notification> { new visualsNovel.buttonField.notification { target = "game", notifyName = "setName", notifyValue = "Menu" } }
        }, new Rect(90, 0, 10, 10));
        visuals.menuFields.Add(still(new visualsNovel.permanentMenuField { upAnimTime = 0, buttons = new List<visualsNovel.buttonField> { menuButton } }, new Rect(90, 0, 10, 10)));

        sound = game.AddComponent<audioBase>();
        sound.musicCollection = clips("a", "b");
        sound.speechCollection = clips("s_en", "s_nl");
        sound.effectsCollection = clips("click");

        notifySender sender = game.AddComponent<notifySender>();
        options = game.AddComponent<DHOptionsSetter>();
        receiver = game.AddComponent<notifyReceiver>();
        receiver.notifications.Add(new notifyReceiver.notification { key = "setName", enabled = true, type = notifyType.setVariable, variableName = "who" });
        receiver.notifications.Add(new notifyReceiver.notification { key = "sub", enabled = true, type = notifyType.commandGosub, labelName = "sub" });
        receiver.notifications.Add(new notifyReceiver.notification { key = "start", enabled = true, type = notifyType.commandStart, filename = "other" });
        receiver.notifications.Add(new notifyReceiver.notification { key = "startAt", enabled = true, type = notifyType.commandStartAt, filename = "main", labelName = "fin" });
        receiver.notifications.Add(new notifyReceiver.notification { key = "go", enabled = true, type = notifyType.resume });
        receiver.notifications.Add(new notifyReceiver.notification { key = "show", enabled = true, type = notifyType.reveal });
        // options can be listed as a notifyReceiver, which the List<notifyReceiver> type requires
        // it to be.
        sender.notifiableObjects.Add(new notifySender.notifyDatabaseEntry { key = "opts", receivers = new List<notifyReceiver> { options } });
        sender.notifiableObjects.Add(new notifySender.notifyDatabaseEntry { key = "game", receivers = new List<notifyReceiver> { receiver } });
        logistics.incomingHandler = receiver;

        saves = game.AddComponent<saveGameHandlerBase>();
        // vars is the only saveable registered.
        saves.saveables.Add(vars);
        achievements = game.AddComponent<achievementModule>();
        game.AddComponent<gameEndingModule>();
        game.AddComponent<adHocHalt>();
    }

    /// <summary>
    /// Text that already starts with "lbl" is taken as complete CSV and returned unchanged. Any
    /// other text gets the header, and each line is padded with pipes. For example, "a|b|c" has 2
    /// pipes, gets 7 more and ends with 9. An empty body becomes one line of 9 pipes. A line with
    /// more than 9 pipes makes the pad count negative, and new string throws. Lines are split on
    /// '\n' only.
    /// </summary>
    static string story(string body)
    {
        if (body.StartsWith("lbl"))
            return body;
        return header + string.Join("\n", body.Split('\n').Select(l => l + new string('|', 9 - l.Count(c => c == '|'))));
    }

    static T still<T>(T field, Rect offset) where T : visualsBase.Field
    {
        // With equal start and resting offsets, the field's up animation doesn't move it.
        field.offset = offset;
        field.upAnimStartOffset = offset;
        return field;
    }

    static List<AudioClip> clips(params string[] names)
    {
        return names.Select(n => new AudioClip { name = n }).ToList();
    }

    public machineState state { get { return logistics.runState; } }

    public string var(string key)
    {
        return vars.readDB(key);
    }

    public void run(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
            Player.Frame();
    }

    public void seconds(float time)
    {
        // The frame count is truncated. With a frame time of 0.3, a time of 1 gives 3.33 and so 3
        // frames. Any time shorter than one frame runs nothing.
        run((int)(time / Player.frameTime));
    }

    public void click(float x = 640, float y = 360)
    {
        Input.Click(x, y);
        // The click is followed by exactly one frame, so a test sees its effect right away.
        run();
    }

    public void press(string button)
    {
        Input.Press(button);
        run();
    }

    // an axis held for one frame, then let go for one
    public void axis(string name, float value)
    {
        Input.SetAxis(name, value);
        run(2);
    }

    public List<GUI.DrawCall> drawn(string kind)
    {
        // Returns the draw calls in recorded order, filtered to those of the given kind.
        return GUI.drawn.Where(d => d.kind == kind).ToList();
    }

    public List<string> texts()
    {
        // Duplicate label texts drawn by several calls collapse to one, kept in first-seen order.
        return drawn("label").Select(d => d.text).Distinct().ToList();
    }

    public GUI.DrawCall picture(string name)
    {
        // Returns the default (null) when no drawn texture has that name.
        return drawn("texture").FirstOrDefault(d => d.texture != null && d.texture.name == name);
    }

    public string focused()
    {
        // Returns the text of the first draw call whose style uses the focus background, or null
        // when there is none.
        return GUI.drawn.Where(d => d.style != null && d.style.normal.background == focus).Select(d => d.text).FirstOrDefault();
    }
}
