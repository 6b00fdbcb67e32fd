/*
 * A visual-novel layer over visualsBase with three features. It draws permanent menus whose
 * buttons can hide the holder, suspend its program partner and send notifications to it. It keeps
 * a history of recorded text lines, and the textScroll axis pages back and forth through them by
 * overwriting one text field. A skip-to-next-choice mode forces block and animation overrides to 0
 * and runs the program's tick on Unity's update until a choice is given. Menus are initialised in
 * Init, ticked in Update before base.Update, and drawn in OnGUI between the base elements and the
 * box.
 */
using UnityEngine;
using System.Collections.Generic;

public class visualsNovel : visualsBase
{
    [System.Serializable]
    public class buttonField : visualsBase.Field
    {
        [System.Serializable]
        public class notification
        {
            public string target;
            public string notifyName;
            public string notifyValue;
        }

        public string controlButtonName = string.Empty;
        bool buttonHeld;
        bool prevButtonHeld;

        public GUIStyle buttonGraphic;

        public List<notification> notifications;

        public bool hideHolder;
        public bool suspendHolderMachine;

        /// <summary>
        /// Edge detection compares this tick's held flag with the previous tick's, which
        /// updateButtonState copies at the end of updateTick.
        /// </summary>
        public bool buttonDown() { return !prevButtonHeld && buttonHeld; }
        public bool buttonHold() { return prevButtonHeld && buttonHeld; }
        public bool buttonUp() { return prevButtonHeld && !buttonHeld; }

        public override int GUIDraw()
        {
            preGUIDraw();

            if (GUI.Button(getOffset(), " ", buttonGraphic))
            {
                buttonHeld = true;
                executeCommands();
            }

            postGUIDraw();

            return 0;
        }

        protected void executeCommands()
        {
            // Nothing happens without both a holder and its program partner; otherwise it hides,
            // then suspends, then sends each notification in list order.
            if (holder != null && holder.progPartner != null)
            {
                if (hideHolder)
                    holder.hide();
                if (suspendHolderMachine)
                    holder.progPartner.suspend();
                foreach (notification note in notifications)
                    holder.progPartner.cmdNotify(note.target, note.notifyName, note.notifyValue);
            }
        }

        void updateButtonState()
        {
            prevButtonHeld = buttonHeld;
        }

        protected void unblockOverride()
        {
            // Input.mousePosition has its origin at the bottom left while GUI rects use the top
            // left, so y is flipped with Screen.height before the hit test.
            Rect offset = getOffset();
            if (Input.GetKeyDown(KeyCode.Mouse0))
                if (offset.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                    holder.unblockPreventTick = true;
        }

        public override void updateTick()
        {
            base.updateTick();

            unblockOverride();

            if (buttonDown())
                Debug.Log("Got GUI button");

            // An input-manager button named by controlButtonName runs the same commands as a
            // click; an empty name disables this.
            if (controlButtonName != string.Empty && Input.GetButtonDown(controlButtonName))
            {
                Debug.Log("Got control button");
                executeCommands();
            }

            // Must run last so the next tick's buttonDown/Hold/Up compare against this tick's
            // state.
            updateButtonState();
        }
    }

    [System.Serializable]
    public class permanentMenuField : visualsBase.Field
    {
        public Texture backPlate;
        public List<buttonField> buttons;

        public override void unblockTick(bool force = false)
        {
            //no default unblocking to allow for this to be perma-on without unblocking weirdness
        }

        public override int GUIDraw()
        {
            preGUIDraw();

            int result = 0;

            GUI.DrawTexture(getOffset(), backPlate);

            // Results are OR-combined, but each buttonField.GUIDraw returns 0, so this stays 0.
            foreach (buttonField button in buttons)
                result |= button.GUIDraw();

            postGUIDraw();

            return result;
        }

        public override void init(visualsBase baseParent = null)
        {
            base.init(baseParent);
            foreach (buttonField buttonF in buttons)
                buttonF.init(baseParent);
        }

        public override void updateTick()
        {
            foreach (buttonField buttonF in buttons)
                buttonF.updateTick();
        }
    }

    public List<permanentMenuField> menuFields;
    /// <summary>
    /// Place IDs whose text turns italic when no character is speaking, and normal otherwise.
    /// </summary>
    public List<int> itallicTextOnNoChar;

    private bool skipToNextChoice;

    public bool inPrevTextMode;

    private tickUpdateMoment prevSystemUpdateMoment = tickUpdateMoment.unityUpdate;

    List<string> recordedLines;

    /// <summary>
    /// Index into setTexts of the field used to show history lines; an out-of-range value cancels
    /// browsing.
    /// </summary>
    public int prevTextField = -1;
    /// <summary>
    /// Index into recordedLines while browsing history, or -1 when not browsing.
    /// </summary>
    public int CurPrevText = -1;

    private bool textScrollPos;
    private bool textScrollNeg;

    public override void recordText(string rec)
    {
        // Empty strings are not recorded; the list is created on the first real line.
        if (rec == string.Empty)
            return;

        if (recordedLines == null)
            recordedLines = new List<string>();

        recordedLines.Add(rec);
    }

    void stopPrevTextMode()
    {
        inPrevTextMode = false;
        CurPrevText = -1;
    }

    void setTextRaw(string rawText)
    {
        if (prevTextField >= 0 && prevTextField < setTexts.Count)
            setTexts[prevTextField].hardTextOverride(rawText);
        else
            stopPrevTextMode();

    }

    void nextTextHandling(bool prevDirection = true)
    {
        // Example with 5 lines: the first scroll up sets CurPrevText to 3. Each further up step
        // decrements, down increments, and both are clamped to 0..4. Scrolling down while not
        // browsing does nothing. With 1 line the start index -1 is clamped to 0.
        if (recordedLines == null || recordedLines.Count == 0)
            return;

        if (CurPrevText == -1)
        {
            if (!prevDirection)
                return;

            CurPrevText = recordedLines.Count - 2;
        }
        else
            CurPrevText += prevDirection ? -1 : 1;

        inPrevTextMode = true;

        if (CurPrevText < 0)
            CurPrevText = 0;
        if (CurPrevText > recordedLines.Count - 1)
            CurPrevText = recordedLines.Count - 1;

        setTextRaw(recordedLines[CurPrevText]);
    }

    public override void setText(string content, int placeID, int blockOverride = -1, int animOverride = -1, int buildAnimOverride = -1)
    {
        // Any new text ends history browsing.
        stopPrevTextMode();

        if (skipToNextChoice)
        {
            // Skip mode replaces the -1 defaults with 0 for every override.
            blockOverride = 0;
            animOverride = 0;
            buildAnimOverride = 0;
        }

        base.setText(content, placeID, blockOverride, animOverride, buildAnimOverride);

        string characterThatSpeaks = setTexts[placeID].currentCharacter;

        if (itallicTextOnNoChar.Contains(placeID))
        {
            if (characterThatSpeaks == string.Empty)
                setTexts[placeID].style.fontStyle = FontStyle.Italic;
            else
                setTexts[placeID].style.fontStyle = FontStyle.Normal;

            // Init is rerun after the font style change, which also re-inits every menu.
            Init();
        }
    }

    public override void setPic(string name, int placeID, int blockOverride = -1, int animOverride = -1)
    {
        if (skipToNextChoice)
        {
            blockOverride = 0;
            animOverride = 0;
        }

        base.setPic(name, placeID, blockOverride, animOverride);
    }

    public override void choiceGive(string varKey, string content, int placeID, int blockOverride = -1, int animOverride = -1, int buildOverride = -1)
    {
        // A new choice ends skip mode and restores the saved tick moment.
        if (skipToNextChoice)
            turnOffSkipToNextChoice();

        base.choiceGive(varKey, content, placeID, blockOverride, animOverride, buildOverride);
    }

    bool checkChoiceOn()
    {
        foreach (choiceField choice in setChoices)
            if (choice.blocking)
                return true;

        return false;
    }

    protected void turnOnSkipToNextChoice()
    {
        // Skip mode is refused while any choice is blocking.
        if (checkChoiceOn())
            return;

        // The current tick moment is saved only on entry, so repeated calls don't overwrite it
        // with unityUpdate.
        if (!skipToNextChoice)
            prevSystemUpdateMoment = progPartner.tickUpdateOn;
        skipToNextChoice = true;

        progPartner.tickUpdateOn = tickUpdateMoment.unityUpdate;

        // Forces the current block to release so skipping starts at once.
        unblockPulse(true);
    }

    protected void turnOffSkipToNextChoice()
    {
        skipToNextChoice = false;
        progPartner.tickUpdateOn = prevSystemUpdateMoment;
    }

    public override void OnGUI()
    {
        if (!visible)
            return;

        GUIStart();

        GUIDrawBaseElements();

        // Menus draw after the base elements and before GUIDrawBoxIn.
        foreach (permanentMenuField menu in menuFields)
            menu.GUIDraw();

        GUIDrawBoxIn();
    }

    protected override void Init()
    {
        base.Init();

        foreach (permanentMenuField menu in menuFields)
            menu.init(this);
    }

    void Update()
    {
        if (!visible)
            return;

        foreach (permanentMenuField menu in menuFields)
            menu.updateTick();

        //up
        if (Input.GetAxis("textScroll") > 0.1f)
        {
            if (!textScrollPos)
                nextTextHandling(true);
            textScrollPos = true;
        }
        else
            textScrollPos = false;
        //down
        if (Input.GetAxis("textScroll") < -0.1f)
        {
            if (!textScrollNeg)
                nextTextHandling(false);
            textScrollNeg = true;
        }
        else
            textScrollNeg = false;

        base.Update();
    }

    /// <summary>
    /// Only "skipToNextChoice" is handled here; every other command goes to the base handler.
    /// </summary>
    public override bool specialOptions(string cmdLn, string arguments = "")
    {
        //processes special options that can be handled as a command
        if (cmdLn == "skipToNextChoice")
        {
            turnOnSkipToNextChoice();
            return true;
        }

        return base.specialOptions(cmdLn, arguments);
    }
}
