// The start: does the Unity player's part for the story engine. It builds the scene in code (the
// components a scene would hold, blank placeholder art and sound), loads the stories beside it
// and runs frames; each typed line is the player's input for one frame:
//   click [X Y]   press BUTTON   axis NAME VALUE   wait SECONDS
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;

static class Program
{
    /// <summary>
    /// print treats a draw whose normal background is this very instance as the focused choice. The
    /// test compares references, so only this texture matches, the one assigned to the choice
    /// style's focused state in build.
    /// </summary>
    static readonly Texture focus = texture("focus");
    static programLogistics logistics;
    static audioBase sound;
    /// <summary>
    /// The screen lines printed last time, kept so print can answer "(no change)".
    /// </summary>
    static List<string> shown = new List<string>();
    /// <summary>
    /// How many entries of Application.openedURLs have already been echoed; print moves it forward.
    /// </summary>
    static int urls;
    /// <summary>
    /// Achievement names already echoed; HashSet.Add returns false for a repeat, so each is printed
    /// once.
    /// </summary>
    static readonly HashSet<string> achievements = new HashSet<string>();

    static void Main()
    {
        // settle(0) runs the story until it first waits, so the opening screen is printed before
        // any input.
        build();
        settle(0);
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            // Runs of spaces are dropped, so "click  5  6" still has three words; an empty line
            // gives "" and falls to the usage message.
            string[] word = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float seconds = 0;
            switch (word.Length == 0 ? "" : word[0])
            {
                // Without coordinates the click lands at the screen centre. With exactly one
                // number (word.Length 2) the guard passes and the click also goes to the centre.
                // With three or more words both numbers must parse.
                case "click" when word.Length < 3 || (valid(word[1]) && valid(word[2])):
                    Input.Click(word.Length > 2 ? number(word[1]) : Screen.width / 2f, word.Length > 2 ? number(word[2]) : Screen.height / 2f);
                    break;
                case "press" when word.Length > 1:
                    Input.Press(word[1]);
                    break;
                case "axis" when word.Length > 2 && valid(word[2]):
                    Input.SetAxis(word[1], number(word[2]));
                    break;
                case "wait" when word.Length > 1 && valid(word[1]):
                    seconds = number(word[1]);
                    break;
                default:
                    Console.WriteLine("input: click [X Y] | press BUTTON | axis NAME VALUE | wait SECONDS");
                    // continue skips Frame and settle, so a bad line costs no game time.
                    continue;
            }
            // Exactly one frame consumes the input, then settle runs on.
            Player.Frame();
            settle(seconds);
        }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same in every locale. float.Parse throws on bad
    /// text, which is why each case checks valid first.
    /// </summary>
    static float number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static bool valid(string s)
    {
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
    }

    static Texture texture(string name, int width = 1, int height = 1)
    {
        return new Texture { name = name, width = width, height = height };
    }

    static List<AudioClip> clips(params string[] names)
    {
        return names.Select(n => new AudioClip { name = n }).ToList();
    }

    /// <summary>
    /// Gives a field the same start and resting rect, unlike the character field, whose start x of
    /// 100 differs from its resting x of 35.
    /// </summary>
    static void still(visualsBase.Field field, Rect offset)
    {
        field.offset = offset;
        field.upAnimStartOffset = offset;
    }

    static void build()
    {
        GameObject game = new GameObject("story");
        CSVReader reader = game.AddComponent<CSVReader>();
        // OrderBy on a bool puts false first, so story.csv is added ahead of the other .csv files,
        // and the stable sort keeps their directory order. Names drop the extension, which is how
        // the notifications below refer to "story" and "chapter2".
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.csv").OrderBy(f => Path.GetFileName(f) != "story.csv"))
            reader.sourceFiles.Add(new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) });
        varDB vars = game.AddComponent<varDB>();
        logistics = game.AddComponent<programLogistics>();
        logistics.startOnUnityBoot = true;

        visualsNovel visuals = game.AddComponent<visualsNovel>();
        visuals.designAspectRatio = new Vector2(16, 9);
        visuals.picList = new[] { texture("street", 1920, 1080), texture("room", 1920, 1080), texture("anna", 600, 1200), texture("ben", 600, 1200) };
        visualsBase.picField background = new visualsBase.picField { fadeAnim = true };
        still(background, new Rect(0, 0, 100, 100));
        visualsBase.picField character = new visualsBase.picField { offset = new Rect(35, 5, 30, 65), upAnimStartOffset = new Rect(100, 5, 30, 65) };
        visuals.setPics.AddRange(new[] { background, character });
        visualsBase.txtField text = new visualsBase.txtField
        {
            defaultBlocking = true, recordText = true, buildType = visualsBase.txtField.textBuildType.perWord, maxChars = 60,
            waitPic = texture("next"), waitPicField = new visualsBase.picField(), style = new GUIStyle { fontSize = 4 }
        };
        still(text, new Rect(5, 72, 90, 25));
        still(text.waitPicField, new Rect(92, 92, 3, 5));
        visuals.setTexts.Add(text);
        visuals.prevTextField = 0;
        // Text field 0 is marked for italics when no character is speaking; print shows such
        // labels as "text (italic)".
        visuals.itallicTextOnNoChar.Add(0);
        GUIStyle choiceStyle = new GUIStyle { fontSize = 4 };
        choiceStyle.focused.background = focus;
        visualsBase.choiceField choices = new visualsBase.choiceField
        {
            defaultBlocking = true, upAnimTime = 0, onClickSoundName = "click", styleBank = new visualsBase.choiceStyles { btnStyle = choiceStyle, lblStyle = choiceStyle }
        };
        still(choices, new Rect(25, 15, 50, 50));
        visuals.setChoices.Add(choices);
        visuals.unblockButtons.Add("next");
        visualsNovel.permanentMenuField menu = new visualsNovel.permanentMenuField
        {
            upAnimTime = 0, backPlate = texture("menu"),
            buttons = new List<visualsNovel.buttonField> { button("skip", 77, "options", "skipToNextChoice"), button("pause", 84, "game", "pause"), button("continue", 91, "game", "continue") }
        };
        still(menu, new Rect(76, 1, 23, 8));
        menu.buttons[0].controlButtonName = "skip";
        menu.buttons[1].hideHolder = true;
        menu.buttons[1].suspendHolderMachine = true;
        visuals.menuFields.Add(menu);

        sound = game.AddComponent<audioBase>();
        sound.crossFade = true;
        sound.musicCollection = clips("theme", "calm");
        sound.speechCollection = clips("anna_hello", "anna_hallo", "anna_dice", "anna_gooi", "anna_en", "anna_nl", "anna_en2", "anna_nl2",
            "anna_wait", "anna_wacht", "anna_pause", "anna_pauze", "anna_skip", "anna_overslaan", "ben_hi", "ben_hoi", "ben_chat", "ben_praat");
        sound.effectsCollection = clips("door", "click");

        notifySender sender = game.AddComponent<notifySender>();
        DHOptionsSetter options = game.AddComponent<DHOptionsSetter>();
        notifyReceiver receiver = game.AddComponent<notifyReceiver>();
        // setName writes the notified value into playerName; pause runs a gosub to label pause;
        // toChapter starts the file chapter2; toFinale starts story at label finale.
        receiver.notifications.Add(notification("setName", notifyType.setVariable, variable: "playerName"));
        receiver.notifications.Add(notification("pause", notifyType.commandGosub, label: "pause"));
        receiver.notifications.Add(notification("toChapter", notifyType.commandStart, file: "chapter2"));
        receiver.notifications.Add(notification("toFinale", notifyType.commandStartAt, file: "story", label: "finale"));
        receiver.notifications.Add(notification("continue", notifyType.resume));
        receiver.notifications.Add(notification("show", notifyType.reveal));
        // The sender routes each notification by its target key to every receiver in the entry's
        // list.
        sender.notifiableObjects.Add(new notifySender.notifyDatabaseEntry { key = "options", receivers = new List<notifyReceiver> { options } });
        sender.notifiableObjects.Add(new notifySender.notifyDatabaseEntry { key = "game", receivers = new List<notifyReceiver> { receiver } });
        // Notifications aimed at the story machine itself come in through this receiver.
        logistics.incomingHandler = receiver;

        // Saves cover the varDB made above, so a save or load round-trips the story's variables.
        game.AddComponent<saveGameHandlerBase>().saveables.Add(vars);
        game.AddComponent<achievementModule>();
        game.AddComponent<gameEndingModule>();
        game.AddComponent<adHocHalt>();
    }

    /// <summary>
    /// The name serves as both the button's texture and its label in print, which reads it back
    /// from style.normal.background.name.
    /// </summary>
    static visualsNovel.buttonField button(string name, float x, string target, string notify)
    {
        GUIStyle graphic = new GUIStyle();
        graphic.normal.background = texture(name);
        visualsNovel.buttonField b = new visualsNovel.buttonField
        {
            upAnimTime = 0, buttonGraphic = graphic,
            notifications = new List<visualsNovel.buttonField.notification> { new visualsNovel.buttonField.notification { target = target, notifyName = notify } }
        };
        still(b, new Rect(x, 2, 6, 6));
        return b;
    }

    /// <summary>
    /// Fields left out stay empty strings.
    /// </summary>
    static notifyReceiver.notification notification(string key, notifyType type, string variable = "", string label = "", string file = "")
    {
        return new notifyReceiver.notification { key = key, enabled = true, type = type, variableName = variable, labelName = label, filename = file };
    }

    // frames for the given time, then for a second and on until the story waits for the player
    static void settle(float seconds)
    {
        // Each Frame adds Player.frameTime (0.02 s) to Time.time, so "wait 0.1" gives about 5
        // frames and seconds = 0 gives none.
        for (float end = Time.time + seconds; Time.time < end; )
            Player.Frame();
        // After the wait, at least 1 / 0.02 = 50 frames (about a second of game time) run, then
        // more only while the machine is still running. The cap of 100000 frames (2000 s) stops a
        // story that never waits, and a quit request ends the loop at once.
        for (int frame = 0; !Application.quitRequested && (frame < 1 / Player.frameTime || (logistics.runState == machineState.running && frame < 100000)); frame++)
            Player.Frame();
        print();
    }

    static void print()
    {
        List<string> screen = new List<string>();
        List<string> menu = new List<string>();
        // GUI.drawn holds only the last frame's draw calls, since Frame clears it before OnGUI.
        foreach (GUI.DrawCall d in GUI.drawn)
        {
            bool focused = d.style != null && d.style.normal.background == focus;
            string line = null;
            if (d.kind == "label" && d.text.Trim() != string.Empty)
                line = (d.style.fontStyle == FontStyle.Italic ? "text (italic): " : "text: ") + d.text.Replace("\n", "\n    ");
            else if (d.kind == "texture" && d.texture != null && d.texture.name != "menu")
                line = "picture: " + d.texture.name;
            else if (d.kind == "button")
                menu.Add(d.style.normal.background.name + " " + (int)(d.rect.x + d.rect.width / 2) + " " + (int)(d.rect.y + d.rect.height / 2));
            else if (d.kind == "choice" || d.kind == "field")
                screen.Add((focused ? "choice > " : "choice   ") + d.text);
            else if (d.kind == "slider")
                screen.Add("    slider " + d.value + " (" + d.min + ".." + d.max + ")");
            // Only text and picture lines are de-duplicated; choice and slider lines are added
            // directly and may repeat.
            if (line != null && !screen.Contains(line))
                screen.Add(line);
        }
        if (menu.Count > 0)
            screen.Add("menu (click X Y): " + string.Join(", ", menu));
        // While music cross-fades, the old clip plays on the other deck, so both music decks can
        // show.
        foreach (KeyValuePair<string, AudioSource> deck in new Dictionary<string, AudioSource> { { "music", sound.music }, { "music (other deck)", sound.musicSlaveDeck }, { "speech", sound.speech }, { "effect", sound.effect } })
            if (deck.Value != null && deck.Value.isPlaying)
                screen.Add(deck.Key + ": " + deck.Value.clip.name + " volume " + deck.Value.volume.ToString("0.00", CultureInfo.InvariantCulture));
        if (!screen.SequenceEqual(shown))
            Console.WriteLine("---\n" + string.Join("\n", screen));
        else
            Console.WriteLine("--- (no change)");
        shown = screen;
        // Only URLs opened since the last print are echoed.
        for (; urls < Application.openedURLs.Count; urls++)
            Console.WriteLine("opened: " + Application.openedURLs[urls]);
        // ToList runs the Where, with its Add side effect, before any printing, so only names new
        // since the last print appear.
        foreach (string a in SteamUserStats.achievements.Where(a => achievements.Add(a)).ToList())
            Console.WriteLine("achievement: " + a);
        if (Application.quitRequested)
            Console.WriteLine("the story has ended");
    }
}
