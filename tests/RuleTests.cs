/*
 * Each test pins down one rule the story engine keeps beneath the jobs, building a Scene from
 * story lines and asserting on variables, the machine state, drawn text or computed rects. Most
 * scenes run in CPUTime mode, so a single run reaches the end or the first wait. Theories feed one
 * scene shape several inputs, so one story covers a whole family of cases, such as every
 * comparison form of IF or a hashtag at each position in a text.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, related cases grouped.
public class RuleTests
{
    [Theory]
    [InlineData("1=1", true)]
    [InlineData("1==2", false)]
    [InlineData("1<2", true)]
    [InlineData("3<=2", false)]
    [InlineData("1>2", false)]
    [InlineData("2>=2", true)]
    [InlineData("1!=1", false)]
    [InlineData("-1<0", true)]
    [InlineData("1<>2", false)]
    [InlineData("(1=1)&(2=3)", false)]
    [InlineData("1=2/2=2", true)]
    [InlineData("((1=1)&(2=2))/(1=2)", true)]
    [InlineData("#nobody>1", false)]
    public void IfTakesItsLabelsOrSkipsTheNextLine(string statement, bool holds)
    {
        // The statement is tested twice. With labels, true jumps to yes and false to no. With
        // empty labels, true runs the next line and false skips it, so next is "ran" only when the
        // statement holds. The data shows & as and, / as or, and <> as not meaning unequal.
        Scene s = new Scene("|IF|" + statement + "|yes|no\nyes|setVar|r|yes\n|goto|both\nno|setVar|r|no\nboth|IF|" + statement + "||\n|setVar|next|ran\n|setVar|end|1",
            mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal(holds ? "yes" : "no", s.var("r"));
        Assert.Equal(holds ? "ran" : "", s.var("next"));
        Assert.Equal("1", s.var("end"));
    }

    [Theory]
    [InlineData("#a start", "6 start")]
    [InlineData("in #a middle", "in 6 middle")]
    [InlineData("at the end #a", "at the end 6")]
    [InlineData("one#newLine two", "one\n two")]
    [InlineData("x #nobody y", "x  y")]
    public void ReplacesHashtags(string text, string shown)
    {
        // An unknown hashtag becomes empty text, which leaves the two spaces around it.
        Scene s = new Scene("|setVar|a|6\n|setVar|t||||" + text, mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal(shown, s.var("t"));
    }

    [Fact]
    public void SavesAndRestoresEveryVarDB()
    {
        // The copy keeps keys in insertion order, with exitable first because it is set at the
        // suspend, and a value containing a space survives the round trip.
        File.Delete("PlayerPrefs.json");
        Scene s = new Scene("|suspend");
        s.run();
        s.vars.writeDB("a", "1");
        s.vars.writeDB("b", "x y");
        varDB copy = s.game.AddComponent<varDB>();
        copy.string2State(s.vars.state2String());
        Assert.Equal(new[] { "exitable", "a", "b" }, copy.values.ConvertAll(v => v.key));
        Assert.Equal(("1", "x y"), (copy.readDB("a"), copy.readDB("b")));

        varDB second = s.game.AddComponent<varDB>();
        second.writeDB("c", 3);
        s.saves.saveables.Add(second);
        // gameSave covers both varDBs, and a later load restores both. Loading a save name that
        // was never written leaves a at 5.
        s.saves.gameSave("two");
        s.vars.writeDB("a", "9");
        second.clearDB();
        s.saves.gameLoad("two");
        Assert.Equal(("1", "3"), (s.var("a"), second.readDB("c")));
        s.vars.writeDB("a", "5");
        s.saves.gameLoad("never");
        Assert.Equal("5", s.var("a"));
    }

    [Fact]
    public void IgnoresBadGotosAndHaltsOnAnEmptyReturn()
    {
        // A goto to its own label and a goto to an unknown label are both passed over; a return
        // with no gosub pending halts the story, so b is never set.
        Scene s = new Scene("self|goto|self\n|goto|nowhere\n|setVar|a|1\n|return\n|setVar|b|1", mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal(("1", ""), (s.var("a"), s.var("b")));
        Assert.Equal(machineState.halted, s.state);

        // With this header, ending in text_en, the machine stays uninitialised and no line runs.
        s = new Scene("lbl|cmd|arg0|arg1|arg2|text_en\n|setVar|a|1|||", mode: tickUpdateMoment.CPUTime);
        s.run();
        Assert.Equal(machineState.uninitialised, s.state);
        Assert.Equal("", s.var("a"));
    }

    [Fact]
    public void FallsBackToTheDefaultLocaleAndSwitchesSpeechAlone()
    {
        // An unknown locale (fr) falls back to the first pair, Hello and s_en. |locale|nl|spk
        // switches the speech alone, so the text stays Hello while the clip becomes s_nl.
        Scene s = new Scene("|locale|fr\n|txt|0|0|||Hello|s_en|Hallo|s_nl\n|locale|nl|spk\n|txt|0|0|||Hello|s_en|Hallo|s_nl\n|suspend");
        s.run(3);
        Assert.Equal(new[] { "Hello" }, s.texts());
        Assert.Equal("s_en", s.sound.speech.clip.name);
        s.run(3);
        Assert.Equal(new[] { "Hello" }, s.texts());
        Assert.Equal("s_nl", s.sound.speech.clip.name);
    }

    [Fact]
    public void BuildsPagesWordByWordAndCompletesABuildOnAClick()
    {
        // With maxChars 8 the pages are "one two ", "three four " and "five six". A click while a
        // page is building completes it at once; a click on a finished page turns it; the last
        // click sets the story running again.
        Scene s = new Scene("|txt|0||||one two three four five six");
        s.visuals.setTexts[0].maxChars = 8;
        s.run(2);
        Assert.Equal(new[] { "one " }, s.texts());
        s.click();
        Assert.Equal(new[] { "one two " }, s.texts());
        Assert.Equal(machineState.suspended, s.state);
        s.click();
        s.run(3);
        Assert.Equal(new[] { "three four " }, s.texts());
        s.click();
        s.run(3);
        Assert.Equal(new[] { "five six" }, s.texts());
        s.run(2);
        s.click();
        Assert.Equal(machineState.running, s.state);
    }

    [Fact]
    public void PadsToTheDesignAspectRatio()
    {
        Scene s = new Scene("|suspend");
        // A 2000x900 screen is wider than 16:9, so the height of 900 gives a width of 1600,
        // centred at x = (2000 - 1600) / 2 = 200. A 1000x900 screen is taller, so the width gives
        // a height of 562.5 at y = (900 - 562.5) / 2 = 168.75. A zero ratio leaves the whole
        // screen.
        Assert.Equal(new Rect(200, 0, 1600, 900), s.visuals.calculatePadding(new Vector2(16, 9), 2000, 900));
        Assert.Equal(new Rect(0, 168.75f, 1000, 562.5f), s.visuals.calculatePadding(new Vector2(16, 9), 1000, 900));
        Assert.Equal(new Rect(0, 0, 1000, 900), s.visuals.calculatePadding(new Vector2(0, 0), 1000, 900));
    }

    [Theory]
    [InlineData("0;4;2", "4", "0")]
    [InlineData("3;0;1", "0", "3")]
    public void ClampsASliderAtTheEndsOfItsRange(string range, string afterRight, string afterLeft)
    {
        // From d = 2, four moves right and then eight moves left stop at the ends of the range.
        // With "3;0;1" the asserts show that right moves toward the second number, here 0, and
        // left toward the first, here 3.
        Scene s = new Scene("|setVar|d|2\n|choiceBuildSlider|d|0|" + range + "||Delay\n|choiceGive|x|0");
        s.run(4);
        s.axis("vertical", 1);
        for (int i = 0; i < 4; i++)
            s.axis("horizontal", 1);
        Assert.Equal(afterRight, s.var("d"));
        for (int i = 0; i < 8; i++)
            s.axis("horizontal", -1);
        Assert.Equal(afterLeft, s.var("d"));
    }

    [Fact]
    public void MovesTheFocusAcrossChoicePlacesAndWraps()
    {
        // A and B are in choice place 0 and C in place 1. Vertical moves run across both places
        // and wrap from C to A; moving back goes C, B.
        Scene s = new Scene("|choiceBuild|1|0|||A\n|choiceBuild|2|0|||B\n|choiceBuild|3|1|||C\n|choiceGive|x|0|0\n|choiceGive|y|1\n|choiceHide|1");
        s.run(6);
        foreach (string expected in new[] { "A", "B", "C", "A" })
        {
            s.axis("vertical", 1);
            Assert.Equal(expected, s.focused());
        }
        foreach (string expected in new[] { "C", "B" })
        {
            s.axis("vertical", -1);
            Assert.Equal(expected, s.focused());
        }
        // This move focuses C. Once choiceHide removes place 1, the next move lands on A.
        s.axis("vertical", 1);
        s.logistics.resume();
        s.run();
        s.axis("vertical", 1);
        Assert.Equal("A", s.focused());
    }

    [Fact]
    public void IgnoresADisabledNotificationAndAStartWithoutFile()
    {
        // notifyAccept with 0 disables setName, so who stays empty. A commandStart entry without a
        // file is ignored, and the story reaches after.
        Scene s = new Scene("|notifyAccept|setName|0\n|notify|game|setName|Bob\n|notify|game|blank\n|setVar|after|1", mode: tickUpdateMoment.CPUTime);
        s.receiver.notifications.Add(new notifyReceiver.notification { key = "blank", enabled = true, type = notifyType.commandStart });
        s.run();
        Assert.Equal(("", "1"), (s.var("who"), s.var("after")));
    }
}
