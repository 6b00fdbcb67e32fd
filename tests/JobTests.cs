/*
 * Each fact builds a Scene from story lines in the label|command|args format and drives it with
 * runs, clicks, button presses, axis moves and timed waits, then asserts on variables, the machine
 * state, the GUI draws or the audio decks. Scenes in the default tick mode advance by single lines
 * between runs, as the first fact shows, so those facts count runs. CPUTime scenes finish or reach
 * a wait in one run. Facts that read shared state, such as Application.openedURLs,
 * SteamUserStats.achievements or the PlayerPrefs.json save file, expect only what that fact
 * produced.
 */
using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

// One test a job, each through the engine's frames as the player runs them.
public class JobTests
{
    [Fact]
    public void RunsAStoryInEachTickMode()
    {
        // In the default mode the first run executes only the first setVar, so b is still empty;
        // the second run sets b, and the story then halts at its end.
        Scene s = new Scene("|setVar|a|1\n|setVar|b|2");
        s.run();
        Assert.Equal(("1", ""), (s.var("a"), s.var("b")));
        s.run();
        Assert.Equal("2", s.var("b"));
        Assert.Equal(machineState.halted, s.state);

        // CPUTime takes both lines within one run.
        s = new Scene("|setVar|a|1\n|setVar|b|2", mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal(("1", "2"), (s.var("a"), s.var("b")));

        s = new Scene("|setVar|a|1\n|setVar|b|2", mode: tickUpdateMoment.manual);
        // In manual mode frames never advance the story: three runs leave a empty, and each
        // logistics.tick() executes exactly one line.
        s.run(3);
        Assert.Equal("", s.var("a"));
        s.logistics.tick();
        Assert.Equal(("1", ""), (s.var("a"), s.var("b")));
    }

    [Fact]
    public void ShowsTextPageByPage()
    {
        // |char|Anna|0 makes the text appear as "Anna: …", and maxChars 10 splits the sentence
        // into two pages; the story suspends with the wait picture up until a click. |char||0
        // clears the speaker, so "Quiet" is drawn italic.
        Scene s = new Scene("|char|Anna|0\n|txt|0||||Hello there, this pages\n|char||0\n|txt|0|0|||Quiet");
        s.visuals.setTexts[0].maxChars = 10;
        s.run(6);
        Assert.Contains("Anna: Hello there, ", s.texts());
        Assert.NotNull(s.picture("wait"));
        Assert.Equal(machineState.suspended, s.state);
        s.click();
        s.run(3);
        Assert.Contains("Anna: this pages", s.texts());
        // A press of the "next" button advances the text just as the click did.
        s.press("next");
        s.run(6);
        Assert.Contains("Quiet", s.texts());
        Assert.Equal(FontStyle.Italic, s.drawn("label")[0].style.fontStyle);
        Assert.Equal(machineState.halted, s.state);
    }

    [Fact]
    public void SetsAndCalculatesVariables()
    {
        // calc gives 6 * 7 = 42; rand 2 4 yields only 2 or 3, so the upper bound is excluded; in
        // "#a~x" the ~ ends the hashtag, giving "6x", and #newLine becomes a line break.
        Scene s = new Scene("|setVar|a|6\n|calc|b|a|*|7\n|rand|r|2|4\n|setVar|t||||#a~x#newLine#b", mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal("42", s.var("b"));
        Assert.Contains(s.var("r"), new[] { "2", "3" });
        Assert.Equal("6x\n42", s.var("t"));
    }

    [Fact]
    public void FollowsGotoGosubIfLoadAndHalt()
    {
        // Every line that sets bad sits right after a jump or a failed if, so bad staying empty
        // proves each was skipped. gosub into the second file (named other) sets x and returns; if
        // x > 1 fails and skips its next line; if x = 1 holds and jumps to far, which jumps back
        // to label back in the file named main.
        Scene s = new Scene(
            "|goto|a\n|setVar|bad|goto\na|goto|6\n|setVar|bad|line\n|gosub|sub|other\n|if|x|>|1\n|setVar|bad|if\n|if|x|=|1\n|goto|far|other\n|setVar|bad|if\n" +
            "back|IF|(#x=1)&(#far>0)|b|\n|setVar|bad|IF\nb|suspend\n|load|other",
            "|setVar|loaded|1\n|halt\nsub|setVar|x|1\n|return\nfar|setVar|far|1\n|goto|back|main", tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal(machineState.suspended, s.state);
        Assert.Equal(("", "1", "1"), (s.var("bad"), s.var("x"), s.var("far")));
        // After the resume, load other starts that file from its top, so loaded is set, and its
        // halt sets Application.quitRequested.
        s.logistics.resume();
        s.run();
        Assert.Equal("1", s.var("loaded"));
        Assert.True(Application.quitRequested);

        // Neither loading the file that is already running nor loading a file that does not exist
        // stops the story from reaching the next line.
        s = new Scene("|load|main\n|load|none\n|setVar|after|1");
        s.run(3);
        Assert.Equal("1", s.var("after"));
    }

    [Fact]
    public void SwitchesLocale()
    {
        // Locale nl picks the second text and speech pair, so the text is Hallo and the speech
        // clip is s_nl.
        Scene s = new Scene("|locale|nl\n|txt|0|0|||Hello|s_en|Hallo|s_nl\n|suspend");
        s.run(3);
        Assert.Contains("Hallo", s.texts());
        Assert.Equal("s_nl", s.sound.speech.clip.name);

        // A first row of column names is skipped, and empty trailing cells do no harm.
        s = new Scene("lbl|cmd|arg0|arg1|arg2|arg3\n|setVar|a|1||\n|setVar|b|2||");
        s.run(2);
        Assert.Equal(("1", "2"), (s.var("a"), s.var("b")));
    }

    [Fact]
    public void FadesSlidesScalesAndClearsPictures()
    {
        // The picture in field 0 fades in, so its alpha is below 1 after two runs; the one in
        // field 1 starts right of its resting x and reaches the resting rect within 1.1 seconds.
        Scene s = new Scene("|pic|bg|0\n|pic|tall|1\n|suspend\n|picClear|1");
        s.run(2);
        Assert.True(s.picture("bg").color.a < 1);
        Assert.True(s.picture("tall").rect.x > 780);
        s.seconds(1.1f);
        Assert.Equal(1, s.picture("bg").color.a);
        Assert.Equal(new Rect(780, 0, 360, 720), s.picture("tall").rect);
        // After the resume, the picClear line leaves bg gone and tall still drawn.
        s.logistics.resume();
        s.seconds(1.1f);
        Assert.Null(s.picture("bg"));
        Assert.NotNull(s.picture("tall"));
    }

    [Fact]
    public void TakesAChoiceByFocusAndOK()
    {
        // choiceClear removes the earlier "Old" choice, so only One and Two are drawn. The first
        // vertical move focuses One and the second Two; OK stores Two's value 2 in pick and plays
        // the click effect. The choices stay drawn until choiceHide runs after the resume.
        Scene s = new Scene("|choiceBuild|9|0|||Old\n|choiceClear|0\n|choiceBuild|1|0|||One\n|choiceBuild|2|0|||Two\n|choiceGive|pick|0\n" +
            "|choiceGive|peek|0|0\n|suspend\n|choiceHide|0");
        s.run(6);
        Assert.Equal(new[] { "One", "Two" }, s.drawn("choice").ConvertAll(d => d.text));
        s.axis("vertical", 1);
        s.axis("vertical", 1);
        Assert.Equal("Two", s.focused());
        s.press("OK");
        Assert.Equal("2", s.var("pick"));
        Assert.Equal("click", s.sound.effect.clip.name);
        s.run(3);
        Assert.Equal(2, s.drawn("choice").Count);
        s.logistics.resume();
        s.run(2);
        Assert.Empty(s.drawn("choice"));
    }

    [Fact]
    public void SetsAVariableWithASlider()
    {
        // With the range 0;10;2, one move right from 4 gives 6. The click then writes the slider's
        // own value 6 back over the 0 just stored with writeDB.
        Scene s = new Scene("|setVar|vol|4\n|choiceBuildSlider|vol|0|0;10;2||Volume\n|choiceGive|x|0");
        s.run(4);
        Assert.Equal(4, s.drawn("slider")[0].value);
        s.axis("vertical", 1);
        s.axis("horizontal", 1);
        Assert.Equal("6", s.var("vol"));
        s.vars.writeDB("vol", "0");
        s.click();
        Assert.Equal("6", s.var("vol"));
    }

    [Fact]
    public void OpensALinkChoice()
    {
        // One vertical move focuses the link choice, and OK opens its address, once.
        Scene s = new Scene("|choiceBuildHTTP|https://example.org/|0|||Site\n|choiceGive|x|0");
        s.run(3);
        s.axis("vertical", 1);
        s.press("OK");
        Assert.Equal(new[] { "https://example.org/" }, Application.openedURLs);
    }

    [Fact]
    public void PlaysAndCrossFadesSound()
    {
        // After the resume, music b takes the main deck and a moves to the other deck. Half a
        // second in, both decks are between 0.3 and 0.7 volume; 1.1 seconds in, the fade is
        // complete (1 and 0).
        Scene s = new Scene("|music|a\n|sfx|click\n|txt|0|0|||Hi|s_en\n|suspend\n|music|b");
        s.sound.crossFade = true;
        s.run(5);
        Assert.True(s.sound.music.isPlaying && s.sound.effect.isPlaying && s.sound.speech.isPlaying);
        Assert.Equal(("a", "click", "s_en"), (s.sound.music.clip.name, s.sound.effect.clip.name, s.sound.speech.clip.name));
        s.logistics.resume();
        s.seconds(0.5f);
        Assert.Equal(("b", "a"), (s.sound.music.clip.name, s.sound.musicSlaveDeck.clip.name));
        Assert.InRange(s.sound.music.volume, 0.3f, 0.7f);
        Assert.InRange(s.sound.musicSlaveDeck.volume, 0.3f, 0.7f);
        s.seconds(0.6f);
        Assert.Equal((1f, 0f), (s.sound.music.volume, s.sound.musicSlaveDeck.volume));
    }

    [Fact]
    public void WaitsForTimeOrAClick()
    {
        // wait 2 still holds the story at 1.9 seconds and has let it go by 2.1; a click cuts wait
        // 5 short.
        Scene s = new Scene("|wait|2\n|setVar|a|1\n|wait|5\n|setVar|b|1");
        s.run(2);
        s.seconds(1.9f);
        Assert.Equal(machineState.suspended, s.state);
        s.seconds(0.2f);
        Assert.Equal("1", s.var("a"));
        s.click();
        s.run();
        Assert.Equal("1", s.var("b"));
    }

    [Fact]
    public void HidesAndRevealsTheInterface()
    {
        // hide leaves nothing drawn at all; reveal brings the text back.
        Scene s = new Scene("|txt|0|0|||Hi\n|hide\n|suspend\n|reveal");
        s.run(3);
        Assert.Empty(GUI.drawn);
        s.logistics.resume();
        s.run();
        Assert.Contains("Hi", s.texts());
    }

    [Fact]
    public void RunsEachNotificationType()
    {
        // The keys are those the Scene's receiver maps, going by the asserts: setName writes who,
        // sub runs a gosub to label sub, show undoes hide, start begins the second file, go
        // resumes, and startAt jumps into main at fin.
        Scene s = new Scene("|notify|game|setName|Ann\n|notify|game|sub\n|hide\n|notify|game|show\n|suspend\n|notify|game|start\n" +
            "sub|setVar|subbed|1\n|return\nfin|setVar|fin|1", "|setVar|started|1\n|notify|game|startAt", tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal(("Ann", "1", true), (s.var("who"), s.var("subbed"), s.visuals.visible));
        Assert.Equal(machineState.suspended, s.state);
        s.logistics.cmdNotify("game", "go", "");
        s.run();
        Assert.Equal(("1", "1"), (s.var("started"), s.var("fin")));
    }

    [Fact]
    public void SetsOptionsAndSkipsToTheNextChoice()
    {
        // The option variables are copied by setOptions: a textDelay of 3 becomes buildDelay 3,
        // and the percentages 50 and 20 become volumes 0.5 and 0.2. skipToNextChoice then runs
        // past both texts to the choice, and the tick mode is CPUTime again afterwards.
        Scene s = new Scene("|setVar|textDelay|3\n|setVar|musicVolume|50\n|setVar|sfxVolume|20\n|music|a\n|notify|opts|setOptions\n" +
            "|txt|0||||One\n|txt|0||||Two\n|choiceBuild|1|0|||Pick\n|choiceGive|p|0", mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal(3, s.visuals.setTexts[0].buildDelay);
        Assert.Equal((0.5f, 0.2f), (s.sound.music.volume, s.sound.effect.volume));
        Assert.Equal(machineState.suspended, s.state);
        s.logistics.cmdNotify("opts", "skipToNextChoice", "");
        s.run(3);
        Assert.Equal("Pick", s.drawn("choice")[0].text);
        Assert.Equal(tickUpdateMoment.CPUTime, s.logistics.tickUpdateOn);

        // Two skip requests in a row, the second while the first is still in progress, also leave
        // the tick mode at CPUTime.
        s = new Scene("|txt|0|0|||Hi\n|choiceBuild|1|0|||A\n|choiceGive|x|0|0\n|txt|0||||One\n|choiceGive|y|0", mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal((tickUpdateMoment.CPUTime, machineState.suspended), (s.logistics.tickUpdateOn, s.state));
        s.logistics.cmdNotify("opts", "skipToNextChoice", "");
        s.logistics.cmdNotify("opts", "skipToNextChoice", "");
        s.run(3);
        Assert.Equal(tickUpdateMoment.CPUTime, s.logistics.tickUpdateOn);
    }

    [Fact]
    public void MenuButtonHidesSuspendsAndNotifies()
    {
        // The click at (1200, 30) hits a menu button in the Scene's layout: a is set but b is not,
        // the interface is hidden, the story is suspended and who becomes Menu. A press of the
        // "menu" button does the same.
        Scene s = new Scene("|txt|0|0|||Hi\n|setVar|a|1\n|setVar|b|1");
        s.run();
        s.click(1200, 30);
        s.run();
        Assert.Equal(("1", "", "Menu"), (s.var("a"), s.var("b"), s.var("who")));
        Assert.False(s.visuals.visible);
        Assert.Equal(machineState.suspended, s.state);
        s.visuals.reveal();
        s.vars.writeDB("who", "");
        s.press("menu");
        Assert.Equal("Menu", s.var("who"));
        Assert.False(s.visuals.visible);
    }

    [Fact]
    public void ScrollsBackThroughTheTextHistory()
    {
        // A textScroll of +1 shows the earlier text, and -1 returns to the latest.
        Scene s = new Scene("|txt|0||||First\n|txt|0||||Second");
        s.run(4);
        s.click();
        s.run(4);
        Assert.Contains("Second", s.texts());
        s.axis("textScroll", 1);
        Assert.Equal(new[] { "First" }, s.texts());
        s.axis("textScroll", -1);
        Assert.Equal(new[] { "Second" }, s.texts());
    }

    [Fact]
    public void SavesAndLoadsThroughPlayerPrefs()
    {
        // Deleting the save file first keeps saves from earlier runs out. Saving with a = 1 and
        // then loading restores 1 over the later 2.
        File.Delete("PlayerPrefs.json");
        Scene s = new Scene("|setVar|a|1\n|gameSave|s1\n|setVar|a|2\n|suspend\n|gameLoad|s1", mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal("2", s.var("a"));
        s.logistics.resume();
        s.run();
        Assert.Equal("1", s.var("a"));

        // A new Scene still finds s1, so the save outlives the scene through PlayerPrefs. Loading
        // with an extra varDB among the saveables still restores a to 1; after gameClear, a load
        // no longer changes a.
        s = new Scene("|gameLoad|s1", mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal("1", s.var("a"));
        s.saves.saveables.Add(s.game.AddComponent<varDB>());
        s.vars.writeDB("a", "3");
        s.saves.gameLoad("s1");
        Assert.Equal("1", s.var("a"));
        s.saves.gameClear("s1");
        s.vars.writeDB("a", "7");
        s.saves.gameLoad("s1");
        Assert.Equal("7", s.var("a"));
    }

    [Fact]
    public void UnlocksAndResetsAchievements()
    {
        // The achievement reaches the Steam stats, and resetAllAchievements empties them again.
        Scene s = new Scene("|achievement|WIN");
        s.run();
        Assert.Equal(new[] { "WIN" }, SteamUserStats.achievements);
        s.achievements.resetAllAchievements();
        Assert.Empty(SteamUserStats.achievements);
    }

    [Fact]
    public void MarksTheGameExitable()
    {
        // Reaching a suspend is enough to set exitable to 1.
        Scene s = new Scene("|suspend");
        s.run();
        Assert.Equal("1", s.var("exitable"));
    }
}
