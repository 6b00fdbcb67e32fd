/*
 * Draws a screen of pictures, paged text and choice menus with Unity's immediate-mode GUI, and
 * pauses a programLogistics partner while the player reads or chooses. Every field type derives
 * from Field, which turns designer offsets, given as percentages, into pixel rects inside an area
 * fitted to designAspectRatio, and animates them sliding and fading in or out. A caller edits a
 * field through setPic, setText or choiceGive. If the field ends up blocking, blockInitiate
 * suspends the partner. Each Update turns unblock input into unblockTick calls and advances text
 * building, and OnGUI draws pictures, then texts, then choices, then the letterbox bars. The
 * partner resumes when a blocking text runs out of pages, a blocking choice is made or a timed
 * wait ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MonoBehaviour that owns all field lists, the focus state for keyboard or pad navigation of
/// choices, and the block flag shared with progPartner.
/// </summary>
public class visualsBase : MonoBehaviour
{
    /// <summary>
    /// Base of every drawable element: holds the designer rect, the pixel rect worked out in init,
    /// the animation timer and the blocking flag that resumeProgram hands back to holder.
    /// </summary>
    [Serializable]
    public class Field
    {
        /// <summary>
        /// When set, init replaces the computed rect with the whole screen, ignoring offset and the
        /// aspect-ratio padding.
        /// </summary>
        public bool fullscreen = false;
        /// <summary>
        /// Used by editMe when blockInt is neither 0 nor 1.
        /// </summary>
        public bool defaultBlocking = false;

        public bool upAnimation = false;
        /// <summary>
        /// Set to Time.time by AnimInit; with upAnimTime it bounds the window in which
        /// inUpcomingAnimation is true.
        /// </summary>
        private float upAnimStartTime = 0;
        /// <summary>
        /// Animation length in seconds and the divisor of the progress ratio. With 0,
        /// inUpcomingAnimation is never true once AnimInit has run, so the division is never
        /// reached.
        /// </summary>
        public float upAnimTime = 1.0f;
        /// <summary>
        /// True slides from the start rect to offset and fades in. False runs the reverse, and once
        /// finished getOffset reports the start rect.
        /// </summary>
        public bool forwardAnimation = true;
        public bool fadeAnim = false;

        /// <summary>
        /// While true, resumeProgram clears it and asks holder to lift the partner's block.
        /// </summary>
        public bool blocking = false;

        /// <summary>
        /// When true, offsets, styles and sizes are read as percentages of the padded area rather
        /// than pixels.
        /// </summary>
        public bool screenPercentageSized = true;

        /// <summary>
        /// Designer values; offset and trueOffset stay separate so init can recompute pixels from
        /// the untouched designer rect on every call.
        /// </summary>
        public Rect offset;
        protected Rect trueOffset;
        public Rect upAnimStartOffset;
        protected Rect trueUpAnimStartOffset;

        /// <summary>
        /// Set by init; supplies designAspectRatio and calculatePadding and receives blockLift
        /// calls. Null means percentages refer to the full screen.
        /// </summary>
        public visualsBase holder = null;

        #region helpers

        protected bool inUpcomingAnimation()
        {
            // Example: AnimInit at 10.0 with upAnimTime 1 gives true until Time.time reaches 11.0.
            return (Time.time < upAnimStartTime + upAnimTime);
        }

        protected float percOf(float perc, float value)
        {
            // Example: percOf(25, 800) = 200.
            return (perc * value) / 100f;
        }

        /// <summary>
        /// Percentages are taken of the letterboxed area, and its origin is added when ARPadding is
        /// true. Example: design 16:9 on a 1000x1000 screen gives padding (0, 218.75, 1000, 562.5),
        /// so (10, 10, 50, 20) becomes (100, 275, 500, 112.5).
        /// </summary>
        protected Rect makePercentageSized(Rect o, bool ARPadding=true)
        {
            Rect aspectRatioPadding = new Rect(0, 0, Screen.width, Screen.height);

            if (holder != null)
            {
                aspectRatioPadding = holder.calculatePadding(holder.designAspectRatio, Screen.width, Screen.height);
            }

            return new Rect(
                percOf(o.x, aspectRatioPadding.width) + ((ARPadding)?(aspectRatioPadding.x):0),
                percOf(o.y, aspectRatioPadding.height) + ((ARPadding)?(aspectRatioPadding.y):0),
                percOf(o.width, aspectRatioPadding.width),
                percOf(o.height, aspectRatioPadding.height)
                );
        }

        protected Rect fullScreen()
        {
            return new Rect(0, 0, Screen.width, Screen.height);
        }

        /// <summary>
        /// Same scaling for border and padding values, with no origin shift and truncation to whole
        /// pixels.
        /// </summary>
        protected RectOffset makePercentageSized(RectOffset o)
        {
            Rect aspectRatioPadding = new Rect(0, 0, Screen.width, Screen.height);

            if (holder != null)
            {
                aspectRatioPadding = holder.calculatePadding(holder.designAspectRatio, Screen.width, Screen.height);
            }

            return new RectOffset(
                (int)percOf(o.left, aspectRatioPadding.width),
                (int)percOf(o.right, aspectRatioPadding.width),
                (int)percOf(o.top, aspectRatioPadding.height),
                (int)percOf(o.bottom, aspectRatioPadding.height)
                );
        }

        /// <summary>
        /// Scales a size only; x against padded width and y against padded height.
        /// </summary>
        protected Vector2 makePercentageSized(Vector2 o)
        {
            Rect aspectRatioPadding = new Rect(0, 0, Screen.width, Screen.height);

            if (holder != null)
            {
                aspectRatioPadding = holder.calculatePadding(holder.designAspectRatio, Screen.width, Screen.height);
            }

            return new Vector2(
                percOf(o.x, aspectRatioPadding.width),
                percOf(o.y, aspectRatioPadding.height)
                );
        }

        /// <summary>
        /// Returns a scaled copy, leaving the designer style unchanged. fontSize is a percentage of
        /// padded height, for example 5 on a 600-pixel area gives 30. A fixedWidth or fixedHeight
        /// of 0 stays 0, which Unity reads as not fixed.
        /// </summary>
        protected GUIStyle makePercentageSized(GUIStyle o)
        {
            Rect aspectRatioPadding = new Rect(0, 0, Screen.width, Screen.height);

            if (holder != null)
            {
                aspectRatioPadding = holder.calculatePadding(holder.designAspectRatio, Screen.width, Screen.height);
            }

            float screenWidth = aspectRatioPadding.width;
            float screenHeight = aspectRatioPadding.height;

            return new GUIStyle(o)
            {
                border = makePercentageSized(o.border),
                margin = makePercentageSized(o.margin),
                padding = makePercentageSized(o.padding),
                overflow = makePercentageSized(o.overflow),
                fontSize = (int)percOf(o.fontSize, screenHeight),
                contentOffset = new Vector2(
                    percOf(o.contentOffset.x, screenWidth),
                    percOf(o.contentOffset.y, screenHeight)
                    ),
                fixedWidth = (int)percOf(o.fixedWidth, screenWidth),
                fixedHeight = (int)percOf(o.fixedHeight, screenHeight),
            };
        }

        /// <summary>
        /// Vector2.Lerp clamps a to 0..1, so a ratio slightly past 1 cannot overshoot the target
        /// rect.
        /// </summary>
        protected Rect rectLerp(Rect l, Rect r, float a)
        {
            return new Rect(Vector2.Lerp(l.position, r.position, a), Vector2.Lerp(l.size, r.size, a));
        }
        #endregion

        #region pre_post_GUIDraw
        /// <summary>
        /// Example: forward, upAnimTime 1, started at 10.0, now 10.25 gives the rect a quarter of
        /// the way from the start rect to trueOffset. Passing false skips interpolation and returns
        /// the resting rect for the current direction.
        /// </summary>
        public Rect getOffset(bool animate = true)
        {
            if (animate && inUpcomingAnimation())
            {
                if(forwardAnimation)
                    return rectLerp(trueUpAnimStartOffset, trueOffset, (Time.time - upAnimStartTime) / upAnimTime);
                return rectLerp(trueOffset, trueUpAnimStartOffset, (Time.time - upAnimStartTime) / upAnimTime);
            }
            if(forwardAnimation)
                return trueOffset;
            return trueUpAnimStartOffset;
        }

        /// <summary>
        /// Rebuilds pixel rects from the designer values every call, so repeated calls such as
        /// constantReInit follow resolution changes. The fullscreen override is applied last so it
        /// wins over both branches.
        /// </summary>
        public virtual void init(visualsBase baseParent = null)
        {
            holder = baseParent;
            if (screenPercentageSized)
            {
                trueOffset = makePercentageSized(offset);
                trueUpAnimStartOffset = makePercentageSized(upAnimStartOffset);
            }
            else
            {
                trueOffset = offset;
                trueUpAnimStartOffset = upAnimStartOffset;
            }
            if (fullscreen)
            {
                trueOffset = fullScreen();
            }
        }

        /// <summary>
        /// Restarts the animation timer from now in the given direction; callers use it for both
        /// showing and hiding.
        /// </summary>
        public void AnimInit(bool forwardAnim = true)
        {
            upAnimStartTime = Time.time;
            forwardAnimation = forwardAnim;
        }

        /// <summary>
        /// blockInt 0 forces non-blocking, 1 forces blocking and any other value falls back to
        /// defaultBlocking. The animation is then restarted in the requested direction.
        /// </summary>
        public void editMe(int blockInt, bool forwardAnim = true)
        {
            if (blockInt == 0)
                blocking = false;
            else if (blockInt == 1)
                blocking = true;
            else
                blocking = defaultBlocking;

            AnimInit(forwardAnim);
        }

        /// <summary>
        /// Only touches GUI.color during a fade, setting alpha to the animation progress or its
        /// inverse. postGUIDraw must follow to put white back, or later GUI calls inherit the
        /// alpha.
        /// </summary>
        protected void preGUIDraw()
        {
            if (fadeAnim && inUpcomingAnimation())
            {
                if (forwardAnimation)
                    GUI.color = new Color(1, 1, 1, (Time.time - upAnimStartTime) / upAnimTime);
                else
                    GUI.color = new Color(1, 1, 1, 1 - ((Time.time - upAnimStartTime) / upAnimTime));
            }
        }

        /// <summary>
        /// Base draws nothing; every override in this class returns 0.
        /// </summary>
        public virtual int GUIDraw()
        {
            return 0;
        }

        protected void postGUIDraw()
        {
            GUI.color = Color.white;
        }
        #endregion


        /// <summary>
        /// blocking is cleared before blockLift so a second call on the same field cannot lift the
        /// partner again.
        /// </summary>
        protected void resumeProgram()
        {
            if (blocking && holder != null)
            {

                blocking = false;
                holder.blockLift();
            }
        }

        public virtual void unblockTick(bool force=false)
        {
            resumeProgram();
        }


        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void updateTick()
        {

        }
    }

    /// <summary>
    /// Picture slot that keeps the previous texture so a replacement can be drawn over it, or a
    /// removed picture can animate out.
    /// </summary>
    [Serializable]
    public class picField : Field
    {
        private Texture pic = null;
        private Texture prevPic = null;

        public ScaleMode scaling = ScaleMode.ScaleToFit;
        public bool editHeightForScale = true;
        /// <summary>
        /// Texture mode actually used for drawing. ScaleToFit is swapped for StretchToFill on a
        /// rect that scaleWorkaround has already fitted to the texture's aspect.
        /// </summary>
        private ScaleMode trueScaling = ScaleMode.ScaleToFit;

        public override int GUIDraw()
        {
            preGUIDraw();
            // While animating, the previous picture stays visible. If a new picture exists, the
            // old one is drawn at full colour and without motion under it. If the slot is being
            // cleared, the old one itself slides and fades out, since editMe then runs the
            // animation backwards.
            if (prevPic != null && inUpcomingAnimation())
            {
                Color had = GUI.color;
                if(pic != null)
                {
                    GUI.color = Color.white;
                }
                GUI.DrawTexture(getOffset(pic == null), prevPic, trueScaling);
                GUI.color = had;
            }
            if (pic != null)
            {
                // The new picture moves only when there was no previous one, so a direct
                // replacement appears in place and only fades.
                GUI.DrawTexture(getOffset(prevPic == null), pic, trueScaling);
            }
            postGUIDraw();
            return 0;
        }

        public override void init(visualsBase baseParent = null)
        {
            base.init(baseParent);
            // Fits to the current texture, or to the previous one while the slot is being emptied,
            // so the outgoing picture keeps its fitted shape.
            Texture tex = (pic != null) ? (pic) : (prevPic);

            scaleWorkaround(ref trueOffset, tex);
            scaleWorkaround(ref trueUpAnimStartOffset, tex);
        }

        /// <summary>
        /// Shrinks retVal to the texture's aspect and centres it, keeping the sign of width and
        /// height. Example: a 400x400 rect with a 200x100 texture becomes 400x200, moved down by
        /// 100. holder must be set whenever newPic is not null.
        /// </summary>
        protected void scaleWorkaround(ref Rect retVal, Texture newPic)
        {
            if (newPic == null)
                return;

            if (scaling == ScaleMode.ScaleToFit)
            {
                trueScaling = ScaleMode.StretchToFill;
                Rect aspectRatioPaddedOffset = holder.calculatePadding(new Vector2(newPic.width, newPic.height), Mathf.Abs(retVal.width), Mathf.Abs(retVal.height));
                retVal.x += aspectRatioPaddedOffset.x;
                retVal.y += aspectRatioPaddedOffset.y;
                retVal.width = aspectRatioPaddedOffset.width * ((retVal.width < 0) ? (-1) : (1));
                retVal.height = aspectRatioPaddedOffset.height * ((retVal.height < 0) ? (-1) : (1));
            }
            else trueScaling = scaling;
        }

        /// <summary>
        /// The current texture becomes the previous one, and the animation runs forward only when a
        /// texture is given. init is rerun afterwards so the fitted rect matches the new texture.
        /// </summary>
        public void editMe(Texture newPic, int blockInt = -1)
        {
            prevPic = pic;
            pic = newPic;

            base.editMe(blockInt, (pic != null));
            init(holder);
        }

        public bool empty()
        {
            return pic == null;
        }
    }

    /// <summary>
    /// Text slot that splits text into pages of about maxChars at spaces, reveals each page letter
    /// by letter or word by word, draws it with an outline and shows a wait picture when a blocking
    /// page is complete.
    /// </summary>
    [Serializable]
    public class txtField : Field
    {
        public enum textBuildType : int
        {
            none = 0,
            perLetter,
            perWord
        };

        public textBuildType buildType = textBuildType.none;
        /// <summary>
        /// Zero or more: one build step every buildDelay + 1 Update calls. Negative: that many
        /// steps in every Update, for example -3 gives three steps per frame.
        /// </summary>
        public int buildDelay = 0;

        public string text;

        public GUIStyle style;
        /// <summary>
        /// Outline offset in pixels. When percentage sized it is lineOutThickness percent of the
        /// font size, for example 5 with a 40-pixel font gives 2.
        /// </summary>
        private float trueThickness;
        public Color lineOutColor = Color.black;
        public float lineOutThickness = 1;
        public Texture windowArt;
        private GUIStyle trueStyle;

        public string currentCharacter;
        public bool displayCharacterName = true;
        /// <summary>
        /// When true, each new page is passed to holder.recordText.
        /// </summary>
        public bool recordText = false;
        /// <summary>
        /// displayText is what GUIDraw shows. displayStart and displayLength mark the current page
        /// inside text, and buildLength is how much of that page is revealed.
        /// </summary>
        protected string displayText;
        protected int displayStart = 0;
        protected int displayLength = 0;
        protected int buildLength = 0;
        /// <summary>
        /// 0 means init works it out from rect area over font size squared, for example 800x200
        /// with a 40-pixel font gives 20 * 5 = 100. Once set it is no longer recomputed.
        /// </summary>
        public int maxChars = 0;

        public Texture waitPic = null;
        public picField waitPicField;

        public GUIStyle getStyle()
        {
            return trueStyle;
        }

        /// <summary>
        /// style, and waitPicField if the field is percentage sized, must be assigned before this
        /// runs. The wait picture is initialised with the same holder.
        /// </summary>
        public override void init(visualsBase baseParent)
        {
            base.init(baseParent);
            if (screenPercentageSized)
            {
                trueStyle = makePercentageSized(style);
                trueThickness = (lineOutThickness * trueStyle.fontSize) / 100f;
            }
            else
            {
                trueStyle = style;
                trueThickness = lineOutThickness;
            }
            if (maxChars == 0 && trueStyle.fontSize != 0)
            {
                maxChars = (int)trueOffset.width / trueStyle.fontSize * ((int)trueOffset.height / trueStyle.fontSize);
            }
            waitPicField.init(baseParent);
        }

        #region buildAnimation

        private bool buildAnimBusy = false;
        private int hadFrames = 0;
        protected bool inBuildAnimation()
        {
            return buildAnimBusy;
        }

        /// <summary>
        /// With no build type the whole page shows at once, and the wait picture is never set,
        /// because only buildAnimFrame sets it. Otherwise the reveal starts empty and buildAnimTick
        /// advances it.
        /// </summary>
        public void buildAnimInit()
        {
            if (buildType == textBuildType.none)
            {
                buildLength = displayLength;
                buildDisplayText();
            }
            else
            {
                buildLength = 0;
                buildAnimBusy = true;
            }
        }

        protected string characterNameDisplayInsertion()
        {
            return (displayCharacterName && currentCharacter != string.Empty)?(currentCharacter+": "):(string.Empty);
        }

        /// <summary>
        /// Prefix plus the revealed part of the page. Example: text "Hello there friend",
        /// displayStart 6, buildLength 3 gives "the". When the reveal reaches the end of text,
        /// Substring from displayStart avoids a range error.
        /// </summary>
        public void buildDisplayText()
        {
            displayText = characterNameDisplayInsertion();
            if ((displayStart + buildLength) < text.Length)
                displayText += text.Substring(displayStart, buildLength);
            else
                displayText += text.Substring(displayStart);
        }

        protected void buildAnimFrame()
        {
            switch (buildType)
            {
                case textBuildType.perLetter:
                    buildLength++;
                    break;
                case textBuildType.perWord:
                    // The space is searched in the rest of the text beyond the revealed part, and
                    // the step includes the space. Example: page "one two three" grows 0 to 4 to
                    // 8, then to the full page when no space remains.
                    int sep = text.Substring(displayStart + buildLength).IndexOf(" ");
                    if (sep != -1)
                        buildLength += sep + 1;
                    else
                        buildLength = displayLength;
                    break;
                default:
                    break;
            }

            // Clamping lets overshooting steps and skip requests end the build cleanly. A blocking
            // field then shows waitPic unless one is already shown.
            if (buildLength >= displayLength)
            {
                buildLength = displayLength;
                buildAnimBusy = false;
                if(blocking && waitPicField.empty())
                {
                    waitPicField.editMe(waitPic, 0);
                }
            }
        }

        public void buildAnimTick()
        {
            if (inBuildAnimation())
            {
                if (buildDelay >= 0)
                {
                    // Example with buildDelay 0: the first tick only counts, and every later tick
                    // makes one step.
                    if (hadFrames > buildDelay)
                    {
                        buildAnimFrame();
                        hadFrames = 0;
                    }
                    hadFrames++;
                }
                else
                {
                    for (int i = 0; i < (buildDelay * -1); i++)
                    {
                        buildAnimFrame();
                    }
                }
                // Rebuilt every tick while busy, including the tick that finishes the build, so
                // the full page is shown.
                buildDisplayText();
            }
        }
        #endregion

        public override int GUIDraw()
        {
            preGUIDraw();
            // Still drawn during a backward animation after the text was emptied, so the window
            // art can slide or fade out.
            if (text != string.Empty || (!forwardAnimation && inUpcomingAnimation()))
            {
                if(windowArt != null)
                {
                    GUI.DrawTexture(getOffset(), windowArt);
                }

                // The outline is nine copies in lineOutColor on a 3x3 grid offset by -t, 0 and +t,
                // with x reset from getOffset on each row. The real text is then drawn on top.
                Rect outliner = new Rect(getOffset());
                GUIStyle outlineStyle = new GUIStyle(getStyle());
                outlineStyle.normal.textColor = lineOutColor;

                outliner.y -= trueThickness;
                for (int j = 0; j < 3; j++)
                {
                    outliner.x = getOffset().x - trueThickness;
                    for (int i = 0; i < 3; i++)
                    {
                        GUI.Label(outliner, displayText, outlineStyle);
                        outliner.x += trueThickness;
                    }
                    outliner.y += trueThickness;
                }

                GUI.Label(getOffset(), displayText, getStyle());
            }
            postGUIDraw();

            // Drawn after postGUIDraw so the wait picture is not affected by this field's fade.
            waitPicField.GUIDraw();
            return 0;
        }

        public void editMe(string newText, int blockInt = -1)
        {
            // Empty text forces non-blocking and a backward animation.
            if (newText == string.Empty)
                blockInt = 0;

            // Paging is reset, and nextText must run before buildAnimInit because the build reads
            // displayLength.
            editMe(blockInt, (newText.Length != 0));
            text = newText;
            displayStart = 0;
            displayLength = 0;
            nextText();
            buildAnimInit();
        }

        /// <summary>
        /// A non-empty txt replaces the name.
        /// </summary>
        public void setChar(string newChar, string txt="")
        {
            if (txt == string.Empty)
                currentCharacter = newChar;
            else
                currentCharacter = txt;
        }

        protected void recordTextTick()
        {
            if (recordText)
            {
                // Records the whole page, not just the revealed part. holder must be set when
                // recordText is true.
                holder.recordText(characterNameDisplayInsertion() + text.Substring(displayStart, displayLength));
            }
        }

        public void hardTextOverride(string cominThru)
        {
            // Lasts only until the next buildDisplayText, from a build tick or editMe.
            displayText = cominThru;
        }

        //return wether gate should be blocked
        public bool nextText()
        {

            // With no text left it returns false and changes nothing. Otherwise it moves past the
            // current page and takes whole words, each with its trailing space, while the page is
            // under maxChars, so a page can run past maxChars by one word. Example: "aa bb cc dd"
            // with maxChars 5 gives page "aa bb ". When no space remains, the page takes the rest
            // of the text.
            if (displayStart + displayLength >= text.Length)
                return false;

            displayStart += displayLength;
            displayLength = 0;
            int sep = text.Substring(displayStart).IndexOf(" ");
            while (sep != -1 && ((displayStart + displayLength + sep) < text.Length) && displayLength < maxChars)
            {
                displayLength += sep + 1;
                sep = text.Substring(displayStart + displayLength).IndexOf(" ");
                if (sep == -1)
                    break;
            }
            if (sep == -1)
            {
                displayLength = text.Substring(displayStart).Length;
            }

            recordTextTick();
            return true;
        }

        /// <summary>
        /// Non-blocking texts ignore unblock input. A press while building only completes the page,
        /// and the next build frame then ends the build. force skips that and pages straight on.
        /// </summary>
        public override void unblockTick(bool force=false)
        {
            if (blocking)
            {
                if (buildAnimBusy && !force)
                {
                    buildLength = displayLength;
                }
                else
                {
                    if (nextText())
                    {
                        buildAnimInit();
                        // Clearing the wait picture through editMe animates it out instead of
                        // removing it at once.
                        waitPicField.editMe(null, 0);
                    }
                    else
                    {
                        // No pages remain, so the partner's block is lifted.
                        resumeProgram();
                        waitPicField.editMe(null, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Styles handed to each choice's GUIFunction, already scaled by choiceField.init when
    /// percentage sized.
    /// </summary>
    [Serializable]
    public class choiceStyles
    {
        public GUIStyle btnStyle;
        public GUIStyle lblStyle;
        public GUIStyle slideStyle;
        public GUIStyle thumbStyle;
    }

    /// <summary>
    /// Plain button entry whose value is written under the field's variable key when chosen.
    /// </summary>
    [Serializable]
    public class choice
    {
        public int value;
        public string text = string.Empty;
        public choice(int val = 0, string txt = "")
        {
            value = val;
            text = txt;
        }

        /// <summary>
        /// Copies the style and, when focused, moves the focused look into the normal state,
        /// because keyboard focus here is tracked by index, not by Unity's control focus.
        /// </summary>
        protected GUIStyle makeFocusStyle(GUIStyle original, bool focused)
        {
            GUIStyle newStyle = new GUIStyle(original);
            if (focused)
            {
                newStyle.normal.textColor = newStyle.focused.textColor;
                newStyle.normal.background = newStyle.focused.background;
            }
            return newStyle;
        }

        /// <summary>
        /// holder must be non-null despite the default.
        /// </summary>
        public virtual void takeAction(choiceField holder = null)
        {
            holder.makeChoice(value);
        }

        //return difference in index count to draw after this one
        public virtual int GUIFunction(choiceField holder, choiceStyles style, bool focused=false)
        {
            // Triggered by a click or by releasing the "OK" button while this entry holds index
            // focus.
            if (GUILayout.Button(text, makeFocusStyle(style.btnStyle, focused)) || (focused && Input.GetButtonUp("OK")))
            {
                takeAction(holder);
            }

            return 0;
        }


        /// <summary>
        /// identifyFocussableChoices adds only entries returning true.
        /// </summary>
        public virtual bool focusable()
        {
            return true;
        }
    }

    /// <summary>
    /// Entry that opens url. It does not call makeChoice, so it writes no variable, plays no sound
    /// and lifts no block.
    /// </summary>
    public class choiceHTTP : choice
    {
        public string url = string.Empty;
        public choiceHTTP(string newUrl = "", string txt = "") : base(0, string.Empty)
        {
            url = newUrl;
            text = txt;
        }

        public override void takeAction(choiceField holder = null)
        {
            Application.OpenURL(url);
        }
    }

    public class choiceSlide : choice
    {
        public string varKey = string.Empty;
        public int min = 0;
        public int max = 10;
        public int step = 1;
        /// <summary>
        /// vars is "min;max;step". Split always yields at least one part, and a part that fails to
        /// parse sets that bound to 0 through TryParse. Example: "5;20" gives min 5, max 20, step
        /// 1.
        /// </summary>
        public choiceSlide(int startVal, string slideVarKey = "", string txt = "", string vars = "0;10;1") : base(0, string.Empty)
        {
            varKey = slideVarKey;
            text = txt;
            value = startVal;
            string[] info = vars.Split(';');
            if (info.Length > 0)
            {
                Int32.TryParse(info[0], out min);
            }
            else
            {
                min = 0;
            }
            if (info.Length > 1) {
                Int32.TryParse(info[1], out max);
            }
            else
            {
                max = 10;
            }
            if (info.Length > 2) {
                Int32.TryParse(info[2], out step);
            }
            else
            {
                step = 1;
            }
        }

        /// <summary>
        /// Writes the slider value straight to the owning screen's partner under varKey, bypassing
        /// makeChoice, so no sound is played and no block is lifted.
        /// </summary>
        public override void takeAction(choiceField holder)
        {
            holder.holder.progPartner.setMemVal(varKey, value);
        }

        /// <summary>
        /// Edge flags so a held axis moves the slider one step per push.
        /// </summary>
        private bool horizontalPos = false, horizontalNeg = false;

        public override int GUIFunction(choiceField holder, choiceStyles style, bool focused = false)
        {
            // Used as a label: the returned edit is discarded.
            GUILayout.TextField(text, makeFocusStyle(style.lblStyle, focused));
            value =  Mathf.RoundToInt(GUILayout.HorizontalSlider(
                value,
                min,
                max,
                style.slideStyle,
                style.thumbStyle
                ));
            // Any left-button release, on the slider or not, writes the value.
            if (Input.GetMouseButtonUp(0))
            {
                takeAction(holder);
            }

            if (focused)
            {

                // A reversed range (min above max) flips the step direction and the clamp bounds.
                // Example: min 10, max 0, step 2 gives -2 per push to the right, with value
                // clamped to 0..10.
                int stepCorrected = step * ((min < max)?(1):(-1));

                if (Input.GetAxis("horizontal") < -0.3)
                {
                    if (!horizontalNeg)
                    {
                        value -= stepCorrected;
                    }
                    horizontalNeg = true;
                }
                else
                {
                    horizontalNeg = false;
                }
                if (Input.GetAxis("horizontal") > 0.3)
                {
                    if (!horizontalPos)
                    {
                        value += stepCorrected;
                    }
                    horizontalPos = true;
                }
                else
                {
                    horizontalPos = false;
                }

                if (stepCorrected > 0)
                {
                    if (value > max) value = max;
                    if (value < min) value = min;
                }
                else
                {
                    if (value < max) value = max;
                    if (value > min) value = min;
                }

                // While the axis is held, the value is written on every call, not only on the
                // step.
                if (horizontalNeg || horizontalPos)
                    takeAction(holder);
            }
            else
            {
                horizontalPos = false;
                horizontalNeg = false;
            }

            return 0;
        }
    }


    /// <summary>
    /// Menu slot laying its choices out in a grid of columns inside its rect, with keyboard focus
    /// supplied by the screen through focusSet.
    /// </summary>
    [Serializable]
    public class choiceField : Field
    {
        public List<choice> choices;
        public int columns = 1;
        public Texture platePic;
        public Texture spacer;
        public Vector2 spacerSize;
        private Vector2 trueSpacerSize;

        public bool centerHorizontal = true;
        public bool centerVertical = true;
        

        public choiceStyles styleBank;
        public GUIStyle btnStyle;
        private choiceStyles trueStyleBank;


        public bool shown = false;


        /// <summary>
        /// Set by editMe; makeChoice writes the chosen value here under variableKey.
        /// </summary>
        public programLogistics choiceHandler = null;
        private string variableKey;

        public string onClickSoundName;

        /// <summary>
        /// Index into choices drawn as focused, or -1. GUIDrawBaseElements rewrites it before every
        /// draw.
        /// </summary>
        public int focusSet = -1;

        #region GUIfunction

        /// <summary>
        /// Ignores clicks while hidden or without a handler. A blocking menu lifts the block, hides
        /// itself and resets screen focus. A non-blocking menu stays shown and can be chosen again.
        /// </summary>
        public void makeChoice(int val)
        {
            if (!shown)
            {
                Debug.LogWarning("Managed to hit the choice while not shown, preventing...");
                return;
            }
            if (choiceHandler == null)
            {
                Debug.LogWarning("This choiceField has no choice handler, fix this!");
                return;
            }

            choiceHandler.setMemVal(variableKey, val);
            holder.sendSound(onClickSoundName);
            if (blocking)
            {
                resumeProgram();
                hide();
                holder.resetFocus();
                holder.identifyFocussableChoices();
            }
        }

        public override int GUIDraw()
        {
            preGUIDraw();
            if (shown || (!forwardAnimation && inUpcomingAnimation()))
            {
                if (platePic != null)
                {
                    GUI.DrawTexture(getOffset(), platePic);
                }
                GUILayout.BeginArea(getOffset());

                if (centerVertical) GUILayout.FlexibleSpace();
                // Clamped before the modulo below so a zero column count cannot divide by zero.
                if (columns < 1)
                    columns = 1;
                // Runs ceil(count / columns) rows. Example: 5 entries in 2 columns gives rows 0, 1
                // and 2, and 0 entries gives none.
                for (int i = 0; ((choices.Count % columns == 0 && (i * columns < choices.Count)) || (choices.Count % columns != 0 && (i * columns <= choices.Count))); i++)
                {
                    if (i != 0 && spacer != null)
                    {
                        GUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();
                        GUILayout.Label(spacer, GUILayout.Width(trueSpacerSize.x), GUILayout.Height(trueSpacerSize.y));
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                    }
                    GUILayout.BeginHorizontal();
                    if (centerHorizontal) GUILayout.FlexibleSpace();
                    for (int j = 0; j < columns; j++)
                    {
                        // Row-major index; the last row can be short, so out-of-range slots are
                        // skipped.
                        int index = (i * columns) + j;
                        if (index < choices.Count)
                        {
                            choices[index].GUIFunction(this, trueStyleBank, focusSet == index);
                        }
                    }
                    if (centerHorizontal) GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                if (centerVertical) GUILayout.FlexibleSpace();
                GUILayout.EndArea();
            }
            postGUIDraw();
            return 0;
        }

        #endregion

        public void clear()
        {
            choices.Clear();
        }

        /// <summary>
        /// trueStyleBank is created once and refilled on every init. styleBank must be assigned.
        /// </summary>
        public override void init(visualsBase baseParent)
        {
            base.init(baseParent);

            if (trueStyleBank == null) trueStyleBank = new choiceStyles();
            if (screenPercentageSized)
            {
                trueStyleBank.btnStyle = makePercentageSized(styleBank.btnStyle);
                trueStyleBank.lblStyle = makePercentageSized(styleBank.lblStyle);
                trueStyleBank.slideStyle = makePercentageSized(styleBank.slideStyle);
                trueStyleBank.thumbStyle = makePercentageSized(styleBank.thumbStyle);

                trueSpacerSize = makePercentageSized(spacerSize);
            }
            else
            {
                trueStyleBank.btnStyle = styleBank.btnStyle;
                trueStyleBank.lblStyle = styleBank.lblStyle;
                trueStyleBank.slideStyle = styleBank.slideStyle;
                trueStyleBank.thumbStyle = styleBank.thumbStyle;

                trueSpacerSize = spacerSize;
            }
        }

        public void newChoice(int val, string text)
        {
            choices.Add(new choice(val, text));
        }

        public void newChoiceHTTP(string url, string text)
        {
            choices.Add(new choiceHTTP(url, text));
        }

        public void newChoiceSlide(int startVal, string slideVarKey, string text, string vars)
        {
            choices.Add(new choiceSlide(startVal, slideVarKey, text, vars));
        }

        /// <summary>
        /// Starts a backward animation; GUIDraw keeps drawing until it ends.
        /// </summary>
        public void hide()
        {
            AnimInit(false);
            shown = false;
        }

        /// <summary>
        /// Starts a forward animation, marks the menu shown and records where its answer goes.
        /// </summary>
        public void editMe(string varKey, string newText, programLogistics newHandler, int blockInt = -1)
        {
            editMe(blockInt);
            shown = true;
            variableKey = varKey;
            choiceHandler = newHandler;
        }

        /// <summary>
        /// Empty on purpose in effect: menus ignore unblock input, and only makeChoice lifts their
        /// block.
        /// </summary>
        public override void unblockTick(bool force=false)
        {
        }
    }

    /// <summary>
    /// When false, Update and OnGUI return at once, so no input, building or drawing happens.
    /// </summary>
    public bool visible = true;

    public bool unblockOnLeftMouse = true;

    /// <summary>
    /// When set, skips CheckUnblock for one Update; Update clears it at the end.
    /// </summary>
    public bool unblockPreventTick = false;


    /// <summary>
    /// Searched by texture name in getPic.
    /// </summary>
    public Texture[] picList;

    public List<picField> setPics;

    public List<txtField> setTexts;

    public virtual void recordText(string rec)
    {
    }

    public List<choiceField> setChoices;

    /// <summary>
    /// Input button names; each must exist in Unity's input settings or Input.GetButtonDown throws.
    /// </summary>
    public List<string> unblockButtons;

    /// <summary>
    /// A zero component disables letterboxing; percentages then refer to the full screen.
    /// </summary>
    public Vector2 designAspectRatio;

    public programLogistics progPartner = null;

    /// <summary>
    /// Set only when progPartner.suspend() returned 0 and cleared only when resume() returned 0.
    /// </summary>
    public bool blocking = false;


    //base streaming functions
    protected void blockInitiate()
    {
        // Without a partner nothing is suspended and blocking stays unchanged.
        if (progPartner == null)
            return;
        if (progPartner.suspend() == 0)
            blocking = true;
    }

    public void blockLift()
    {
        if (progPartner == null)
            return;
        if (progPartner.resume() == 0)
            blocking = false;
    }

    protected void unblockPulse(bool force = false)
    {
        // Only texts receive force; pictures and menus always get false. The -1 key then ends any
        // pending timed wait, so user input also skips waits.
        foreach (txtField i in setTexts)
        {
            i.unblockTick(force);
        }
        foreach (picField i in setPics)
        {
            i.unblockTick(false);
        }
        foreach (choiceField i in setChoices)
        {
            i.unblockTick(false);
        }
        unblockUserWait(-1);
    }
    public void CheckUnblock()
    {
        // At most one pulse per call: the first pressed button breaks the loop, and the mouse is
        // skipped once a button fired.
        if (!visible)
            return;
        if (blocking)
        {
            bool hadStringUnblock = false;
            foreach (string i in unblockButtons)
            {
                if (Input.GetButtonDown(i))
                {
                    unblockPulse();
                    hadStringUnblock = true;
                    break;
                }
            }

            if (unblockOnLeftMouse && Input.GetKeyDown(KeyCode.Mouse0) && !hadStringUnblock)
            {
                unblockPulse();
            }
        }
    }

    protected void unblockUserWait(float key)
    {
        // -2 means no wait pending. -1 is a wildcard; any other key must match the latest request.
        // Example: waits requested at 3.0 and then 4.5 make the first coroutine's key 3.0 be
        // rejected.
        if (lastWaitRequestKey == -2f)
            return;
        if (key == lastWaitRequestKey || key == -1f)
        {
            lastWaitRequestKey = -2f;
            blockLift();
        }
        else
        {
            Debug.Log("Resume key " + key + " rejected!");
        }
    }

    protected float lastWaitRequestKey = -2f;

    protected IEnumerator waitRoutine(float sec, float key)
    {
        yield return new WaitForSeconds(sec);
        unblockUserWait(key);
    }

    /// <summary>
    /// Order matters: the partner is suspended first, then the request key Time.time is stored and
    /// passed to the coroutine.
    /// </summary>
    public void userWait(int seconds, int resumableOverride)
    {
        initCheck();
        blockInitiate();
        lastWaitRequestKey = Time.time;
        StartCoroutine(waitRoutine(seconds, lastWaitRequestKey));
    }


    //coordinating turning
    public void Update()
    {
        // Unblock input is handled before focus movement and build ticks within the same frame.
        if (!visible)
            return;
        if (!unblockPreventTick) CheckUnblock();

        focusControl();

        foreach(txtField i in setTexts)
        {
            i.buildAnimTick();
        }
        unblockPreventTick = false;
    }

    //init
    private Texture getPic(string name)
    {
        // An empty name yields null on purpose; setPic then clears the slot, which is how
        // clearAllPics works. Otherwise the first texture with that name wins.
        if (name == string.Empty)
            return null;
        
        foreach (Texture i in picList)
        {
            if (i != null && i.name == name)
                return i;
        }

        Debug.LogWarning("Texture with name '" + name + "' not found, assigning empty");
        return null;
    }

    public Texture backgroundFill;
    public Color backgroundColor;


    public audioBase soundHandler;


    /// <summary>
    /// When true, GUIStart reruns Init on every OnGUI so pixel sizes follow resolution changes.
    /// </summary>
    public bool constantReInit = false;

    /// <summary>
    /// Returns the largest rect of the given aspect centred in the place. Example: 16:9 in
    /// 1000x1000 gives (0, 218.75, 1000, 562.5), and 4:3 in 1920x1080 gives (240, 0, 1440, 1080). A
    /// zero aspect component returns the whole place.
    /// </summary>
    public Rect calculatePadding(Vector2 aspectRatio, float placeWidth, float placeHeight)
    {
        Rect retVal = new Rect(0, 0, placeWidth, placeHeight);

        if (aspectRatio.x == 0 || aspectRatio.y == 0)
            return retVal;

        if (aspectRatio.x / aspectRatio.y > placeWidth / placeHeight)
        {
            retVal.width = placeWidth;
            retVal.height = retVal.width / aspectRatio.x * aspectRatio.y;
            retVal.y =(placeHeight - retVal.height) / 2;
        }
        else
        {
            retVal.height= placeHeight;
            retVal.width = retVal.height / aspectRatio.y * aspectRatio.x;
            retVal.x =(placeWidth - retVal.width) / 2;
        }
        return retVal;
    }
    protected virtual void Init()
    {
        // The partner and sound handler default to components on the same GameObject.
        if (progPartner == null)
            progPartner = GetComponent<programLogistics>();

        if (soundHandler == null)
            soundHandler = GetComponent<audioBase>();

        foreach (picField i in setPics)
        {
            i.init(this);
        }
        foreach (txtField i in setTexts)
        {
            i.init(this);
        }

        foreach (choiceField i in setChoices)
        {
            i.init(this);
        }
    }

    protected bool inited = false;
    /// <summary>
    /// Lazy one-time Init, called by every public entry that edits fields.
    /// </summary>
    public void initCheck()
    {
        if (inited)
            return;
        Init();

        inited = true;
    }

    private void blockCheck(Field newField)
    {
        // Called after editMe, so the field's freshly chosen blocking decides whether to suspend.
        if (newField.blocking)
            blockInitiate();
    }

    public virtual void setPic(string name, int placeID, int blockOverride = -1, int animOverride = -1)
    {
        initCheck();
        // An index at or past the list size is logged and ignored.
        if (placeID >= setPics.Count)
        {
            Debug.LogWarning("PlaceID '" + placeID + "' unknown, not assigning texture");
            return;
        }
        setPics[placeID].editMe(getPic(name), blockOverride);
        blockCheck(setPics[placeID]);
    }

    public void clearAllPics(int exception=-1, int blockOverride = -1, int animOverride = -1)
    {
        for (int i = 0; i < setPics.Count; i++)
        {
            if (i != exception)
                setPic(string.Empty, i, blockOverride, animOverride);
        }
    }

    public virtual void setChar(string charName, int placeID, string txt= "")
    {
        initCheck();
        if (placeID >= setTexts.Count)
        {
            Debug.LogWarning("PlaceID '" + placeID + "' unknown, not assigning character name.");
            return;
        }
        setTexts[placeID].setChar(charName, txt);
    }

    public virtual void setText(string content, int placeID, int blockOverride = -1, int animOverride = -1, int buildAnimOverride = -1)
    {
        initCheck();
        if (placeID >= setTexts.Count)
        {
            Debug.LogWarning("PlaceID '" + placeID + "' unknown, not assigning string of text.");
            return;
        }
        setTexts[placeID].editMe(content, blockOverride);
        blockCheck(setTexts[placeID]);
    }

    //choices
    public void choiceClear(int placeID)
    {
        // These menu helpers call neither initCheck nor a bounds check, so placeID must be a valid
        // index.
        setChoices[placeID].clear();
    }

    public void choiceBuild(int val, int placeID, string text)
    {
        setChoices[placeID].newChoice(val, text);
    }

    public void choiceBuildHTTP(string url, int placeID, string text)
    {
        setChoices[placeID].newChoiceHTTP(url, text);
    }

    public void choiceBuildSlider(int startVal, string varKey, int placeID, string text, string vars)
    {
        setChoices[placeID].newChoiceSlide(startVal, varKey, text, vars);
    }

    public virtual void choiceGive(string varKey, string content, int placeID, int blockOverride = -1, int animOverride = -1, int buildOverride = -1)
    {
        // Focus lists are rebuilt after the menu is shown so the new entries can be navigated.
        setChoices[placeID].editMe(varKey, content, progPartner, blockOverride);
        blockCheck(setChoices[placeID]);
        identifyFocussableChoices();
    }

    public void choiceHide(int placeID)
    {
        setChoices[placeID].hide();
        resetFocus();
        identifyFocussableChoices();
    }


    protected void GUIStart()
    {
        initCheck();
        if (constantReInit)
            Init();

        if (backgroundFill != null)
        {
            GUI.color = backgroundColor;
            // Tinted background over the whole screen, drawn before all fields.
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height),backgroundFill, ScaleMode.ScaleAndCrop);
            GUI.color = Color.white;
        }
    }

    /// <summary>
    /// Draw order sets stacking: pictures, then texts, then menus on top.
    /// </summary>
    protected void GUIDrawBaseElements()
    {
        foreach (picField i in setPics)
        {
            i.GUIDraw();
        }

        foreach (txtField i in setTexts)
        {
            i.GUIDraw();
        }

        int focFi = -1;
        int focCh = -1;

        // Selections index the focus lists, not setChoices, so they are mapped back to real field
        // and entry indices.
        if (selectedFocusField >= 0 && selectedFocusField < focusableFields.Count)
        {
            focFi = focusableFields[selectedFocusField];
            if (selectedFocusChoice >= 0 && selectedFocusChoice < focusableChoices[selectedFocusField].Count)
            {
                focCh = focusableChoices[selectedFocusField][selectedFocusChoice];
            }
        }

        for (int i = 0; i < setChoices.Count; i++)
        {
            if (i == focFi)
                setChoices[i].focusSet = focCh;
            else
                setChoices[i].focusSet = -1;
            setChoices[i].GUIDraw();
        }
    }

    /// <summary>
    /// Drawn last so the bars cover anything that spills outside the design area. There are top and
    /// bottom bars when the padding is vertical, otherwise left and right.
    /// </summary>
    protected void GUIDrawBoxIn()
    {
        if (designAspectRatio.x != 0 && designAspectRatio.y != 0 && backgroundFill != null)
        {
            Rect aspectRatioPadding = calculatePadding(designAspectRatio, Screen.width, Screen.height);
            GUI.color = backgroundColor;

            if (aspectRatioPadding.y > 0)
            {
                GUI.DrawTexture(new Rect(0, 0, aspectRatioPadding.width, aspectRatioPadding.y), backgroundFill, ScaleMode.StretchToFill);
                GUI.DrawTexture(new Rect(0, aspectRatioPadding.y + aspectRatioPadding.height, aspectRatioPadding.width, aspectRatioPadding.y), backgroundFill, ScaleMode.StretchToFill);
            }
            else if (aspectRatioPadding.x > 0)
            {
                GUI.DrawTexture(new Rect(0, 0, aspectRatioPadding.x, aspectRatioPadding.height), backgroundFill, ScaleMode.StretchToFill);
                GUI.DrawTexture(new Rect(aspectRatioPadding.x + aspectRatioPadding.width, 0, aspectRatioPadding.x, aspectRatioPadding.height), backgroundFill, ScaleMode.StretchToFill);
            }

            GUI.color = Color.white;
        }
    }

    public virtual void OnGUI()
    {
        if (!visible)
            return;
        GUIStart();
        GUIDrawBaseElements();
        GUIDrawBoxIn();
    }

    public virtual void hide()
    {
        visible = false;
    }

    public virtual void reveal()
    {
        visible = true;
    }

    /// <summary>
    /// type 0 is an effect, 1 speech and 2 music. Empty names and a missing handler do nothing.
    /// </summary>
    public void sendSound(string name, int type = 0)
    {
        initCheck();

        if (name == string.Empty)
            return;

        if(soundHandler != null)
        {
            switch (type)
            {
                case 0:
                    soundHandler.setEffect(name);
                    break;
                case 1:
                    soundHandler.setSpeech(name);
                    break;
                case 2:
                    soundHandler.setMusic(name);
                    break;
                default:
                    Debug.Log("sendSound function wrongly used.");
                    break;
            }
                
        }
    }

    #region choicestuff

    protected void resetFocus()
    {
        selectedFocusField = -1;
        selectedFocusChoice = -1;
    }

    /// <summary>
    /// focusableFields holds indices into setChoices of shown menus with at least one focusable
    /// entry. focusableChoices is parallel to it and holds those entries' indices.
    /// </summary>
    protected List<int> focusableFields;
    protected List<List<int>> focusableChoices;

    /// <summary>
    /// Positions within the focus lists above; -1 means nothing focused.
    /// </summary>
    protected int selectedFocusField = -1;
    protected int selectedFocusChoice = -1;

    public void identifyFocussableChoices()
    {
        if (focusableFields == null)
            focusableFields = new List<int>();
        if (focusableChoices == null)
            focusableChoices = new List<List<int>>();

        focusableFields.Clear();
        focusableChoices.Clear();

        for (int i = 0; i < setChoices.Count; i++)
        {
            if (setChoices[i].shown)
            {
                List<int> fc = new List<int>();

                for (int j = 0; j < setChoices[i].choices.Count; j++)
                {
                    if (setChoices[i].choices[j].focusable())
                        fc.Add(j);
                }

                if (fc.Count > 0)
                {
                    focusableFields.Add(i);
                    focusableChoices.Add(fc);
                }
            }
        }
    }
    /// <summary>
    /// With empty lists it only rebuilds and resets, so focus moves on the next call. Forward from
    /// none lands on the first entry, and backward from none wraps to the last entry of the last
    /// menu. Example: menus with 2 and 3 entries, at menu 0 entry 1, forward moves to menu 1 entry
    /// 0.
    /// </summary>
    protected void changefocus(bool forward = true)
    {
        if (focusableFields == null || focusableFields.Count == 0)
        {
            identifyFocussableChoices();
            resetFocus();
            return;
        }
        if (selectedFocusField == -1)
        {
            selectedFocusField = 0;
            selectedFocusChoice = (forward) ? (-1) : (0);
        }

        selectedFocusChoice += (forward)?(1):(-1);

        int field_result = 0;

        if (selectedFocusChoice < 0)
        {
            field_result = -1;
        }
        else if (selectedFocusChoice >= focusableChoices[selectedFocusField].Count)
        {
            field_result = 1;
        }

        selectedFocusField += field_result;

        if (selectedFocusField < 0)
            selectedFocusField = focusableFields.Count-1;
        else if (selectedFocusField >= focusableFields.Count)
            selectedFocusField = 0;

        if (field_result < 0)
            selectedFocusChoice = focusableChoices[selectedFocusField].Count - 1;
        else if (field_result > 0)
            selectedFocusChoice = 0;
    }


    /// <summary>
    /// Edge flags so a held axis moves focus once. Negative vertical steps backward and positive
    /// steps forward.
    /// </summary>
    bool upped = false, downed = false;
    protected void focusControl()
    {
        if (Input.GetAxis("vertical") < -0.1)
        {
            if (!upped)
            {
                changefocus(false);
            }
            upped = true;
        }
        else
            upped = false;


        if (Input.GetAxis("vertical") > 0.1)
        {
            if (!downed)
            {
                changefocus(true);
            }
            downed = true;
        }
        else
            downed = false;
    }




    #endregion

    /// <summary>
    /// Hook for subclasses; the base logs the command and returns false.
    /// </summary>
    public virtual bool specialOptions(string cmdLn, string arguments = "")
    {
        Debug.Log(cmdLn + " not implemented, " + arguments + " is meaningless, ignoring");
        return false;
    }
}
