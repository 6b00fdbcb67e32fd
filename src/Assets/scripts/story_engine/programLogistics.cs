/*
 * Interprets a story script read through a CSVReader as a table: row 0 is a header naming the
 * label, command, numbered argument and locale-specific text and speech columns, and each later
 * row is one instruction. Start resolves the helper components and loads the table. Update then
 * calls tick once per frame, or repeatedly within a frame, while runState is running. tick runs
 * the row at CPL, passes its command to varDB memory or to the visual, audio, notification, save
 * and achievement handlers, then moves CPL by lineskip, which goto, if and load change. gosub
 * keeps return points on gosubStack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// Unity adds a CSVReader whenever this component is added, and initialiseMachine falls back to it
/// when programSource is unassigned.
/// </summary>
[RequireComponent (typeof(CSVReader))]

public class programLogistics : MonoBehaviour {

    /// <summary>
    /// Chooses which columns setLocale re-resolves: speech sets clmSpk, text sets clmTxt, all sets
    /// both.
    /// </summary>
    public enum localeType{ speech, text, all}
    /// <summary>
    /// With unityUpdate, Update ticks once per frame. With CPUTime, it keeps ticking within one
    /// frame until runState leaves running. Any other value makes Update tick nothing.
    /// </summary>
    public tickUpdateMoment tickUpdateOn = tickUpdateMoment.unityUpdate;

    public bool startOnUnityBoot;
    /// <summary>
    /// Two-character code matched against the two characters that follow one separator character
    /// after a text or spk column prefix; used as the fallback when currentLocale has no column.
    /// </summary>
    public string defaultLocale = "en";
    /// <summary>
    /// Every occurrence of this character is removed from text cells in tick, after hashtag
    /// replacement.
    /// </summary>
    public char textIgnoreChar = '~';
    /// <summary>
    /// If this is empty when a program loads, loadProgram fills it with defaultLocale before
    /// resolving the text and speech columns.
    /// </summary>
    public string currentLocale;

    public machineState runState;
    public CSVReader programSource;
    /// <summary>
    /// Rows of cells from the CSV; program[0] is the header row, so instructions start at index 1.
    /// </summary>
    private List<List<string>> program;
    public varDB memory;
    /// <summary>
    /// Maps argument number to column index, built from argN headers; gaps hold -1, and tick reads
    /// indices 0 to 3.
    /// </summary>
    private List<int> clmArg;
    /// <summary>
    /// Row index of the instruction the next tick will run.
    /// </summary>
    private int CPL;
    /// <summary>
    /// Name of the loaded program; loadProgram refuses a program whose name equals it, and gosub
    /// entries store it so return can switch back.
    /// </summary>
    private string CPN;
    public Stack<gosubEntry> gosubStack;
    public visualsBase userInterface;
    public audioBase soundHandler;
    public achievementModule achievementHandler;
    public notifySender notifyHandler;
    public notifyReceiver incomingHandler;
    public saveGameHandlerBase saveGameHandler;

    /// <summary>
    /// Column indices found in the header, -1 when absent; clmTxt and clmSpk stay -1 when no locale
    /// column matches, and tick then uses empty text or speech.
    /// </summary>
    private int clmLbl = -1;
    private int clmCmd = -1;
    private int clmTxt = -1;
    private int clmSpk = -1;

    /// <summary>
    /// Rows tick advances after a command: reset to 1 at each tick, 0 after a goto so the target
    /// row runs next, 2 after a failed if so the following row is skipped.
    /// </summary>
    private int lineskip = 1;

    // Use this for initialization
    private void Start () {
        // Loading comes after initialiseMachine because loadProgram needs programSource and the
        // clmArg list created there.
        if(initialiseMachine())
        { 
            initialiseProgram();
            if (startOnUnityBoot)
                startProgram();
        }
        else
            Debug.LogError (gameObject.name + ": machine not initialised. StoryEngine scripts will not run!");
	}

    /// <summary>
    /// Records the column of an argN header; the text after the first three characters must parse
    /// as a non-negative integer, e.g. 3 for 'arg3'.
    /// </summary>
    private void addArg(string columnName, int currentColumn){
        int argIndex = -1;
        if(!int.TryParse(columnName.Substring(3), out argIndex)){
            Debug.Log ("column not an indexed argument, aborting...");
            return;
        }
        if(argIndex < 0){
            Debug.Log ("column index is negative, aborting...");
            return;
        }
        // Pads with -1 so any index can be assigned: 'arg3' seen first turns an empty list into
        // [-1, -1, -1, column], and later arg0 to arg2 headers fill the gaps.
        while(clmArg.Count <= argIndex){
            clmArg.Add(-1);
        }
        clmArg[argIndex] = currentColumn;
    }

    /// <summary>
    /// Scans header cells that start with type and reads the two characters after one separator,
    /// e.g. indices 4 and 5 of a six-character spk cell. A thisLoc match wins, then a defaultLocale
    /// match, else -1; among several matches the rightmost wins.
    /// </summary>
    private int findLocale(string thisLoc, string type){
        int prefLoc = -1, defLoc = -1;
        bool found = false;
        for ( int i = 0; i < program[0].Count ; i++){
            string cell = program[0][i];
            if (cell.Length >= type.Length)
                if (cell.Substring (0, type.Length) == type) {
                    // A cell equal to the bare prefix, or one or two characters longer, cannot
                    // hold a locale code and is only reported.
                    if (cell.Length >= type.Length + 3) {
                        if (cell.Substring (type.Length + 1, 2) == thisLoc) {
                             prefLoc = i;
                            found = true;
                        }
                        else if (cell.Substring (type.Length + 1, 2) == defaultLocale)
                             defLoc = i;
                    }
                    else
                        Debug.LogWarning("Program column " + i +" called '"+cell+"' not recognised as locale " +type);
                }
        }
        if (!found) {
            if (defLoc != -1){
                Debug.LogWarning("Locale " + thisLoc + " not found, falling back to default for " + type);
                prefLoc = defLoc;
            }
            else
                Debug.LogWarning("Locale " + thisLoc + " default is missing too for " + type);
        }
        return prefLoc;
    }

    //Use this function when you want te change locale live (say, with a button press)
    public void setLocale(string thisLoc, localeType which = localeType.all){
        // Text and speech columns are resolved separately, so each can fall back to defaultLocale
        // on its own.
        if(which == localeType.text || which == localeType.all)
            clmTxt = findLocale(thisLoc, "text");
        if(which == localeType.speech || which == localeType.all)
            clmSpk = findLocale(thisLoc, "spk");
    }

    /// <summary>
    /// Fills unassigned references from the same GameObject. Only programSource is required, and a
    /// varDB is added when none exists. Other handlers may stay null, which tick checks before some
    /// commands.
    /// </summary>
    private bool initialiseMachine(){
        if (programSource == null)
        {
            programSource = GetComponent<CSVReader> ();
            if (programSource == null)
            {
                Debug.LogWarning("No usable program source found. Machine not able to run. Add source and try again!");
                return false;
            }
        }
        if (memory == null)
        {
            memory = GetComponent<varDB>();
            if(memory == null)
                memory = gameObject.AddComponent<varDB>();
        }

        if (userInterface == null)
            userInterface = GetComponent<visualsBase>();
        if (soundHandler == null)
            soundHandler = GetComponent<audioBase>();
        if (notifyHandler == null)
            notifyHandler = GetComponent<notifySender>();
        if (incomingHandler == null)
            incomingHandler = GetComponent<notifyReceiver>();
        if (saveGameHandler == null)
            saveGameHandler = GetComponent<saveGameHandlerBase>();
        if (achievementHandler == null)
        {
            achievementHandler = GetComponent<achievementModule>();
        }
        // clmArg is created only here, so argument column entries persist across later program
        // loads unless a new header overwrites them.
        clmArg = new List<int>();
        gosubStack = new Stack<gosubEntry>();
        runState = machineState.uninitialised;

        return true;
    }

    /// <summary>
    /// Reads a program through readFile, which reports its name through tempName, and checks the
    /// header before replacing the current program. It returns false, leaving program and CPL
    /// untouched, when the name equals CPN, the read is empty, or lbl, cmd or four argument slots
    /// are missing.
    /// </summary>
    private bool loadProgram(string programLoad = ""){
        if (programLoad == CPN) {
            Debug.Log ("Note: program is already loaded");
            return false;
        }
        List<List<string>> tempprogram;
        string tempName = string.Empty;
        tempprogram = programSource.readFile(programLoad, ref tempName);
        if(tempprogram == null || tempprogram.Count == 0){
            Debug.Log ("Load failed on initialise, aborting...");
            return false;
        }

        // Cells are classified by name; text and spk cells are accepted here but resolved later by
        // setLocale, and empty cells are skipped.
        for(int cellNum = 0; cellNum < tempprogram[0].Count; cellNum++){
            string cell = tempprogram[0][cellNum];
            if (cell != string.Empty){
            if(cell == "lbl")
                clmLbl = cellNum;
            else if(cell == "cmd")
                clmCmd = cellNum;
            else if(cell.Length >= 3 && cell.Substring(0, 3) == "arg")
                addArg(cell, cellNum);
            else if (cell.Length >= 3 && cell.Substring (0, 3) == "spk")
                continue;
            else if (cell.Length >= 4 && cell.Substring (0, 4) == "text")
                continue;
            else
                Debug.Log("unknown column: " + cell + ", ignoring");
            }
        }
        // clmArg.Count counts slots up to the highest argN index, and tick reads arg0 to arg3, so
        // at least four slots are needed.
        if(clmLbl == -1 || clmCmd == -1 || clmArg.Count < 4){
            Debug.Log ("Columns not rightly initialised, aborting load");
            return false;
        }

        //store the new program, adjust the pointer to the first unread line and produce localisation
        program = tempprogram;
        CPN = tempName;
        // Row 0 is the header, so execution begins at row 1.
        CPL = 1;
        if (currentLocale == string.Empty) 
            currentLocale = defaultLocale;
        setLocale(currentLocale, localeType.all);

        return true;
    }

    private bool initialiseProgram(string programLoad = ""){
        if(!loadProgram(programLoad))
            return false;

        runState = machineState.ready;

        return true;
    }


    /// <summary>
    /// Starts only from ready; like the state methods below, it returns 0 when the transition
    /// happens and -1 when runState does not allow it.
    /// </summary>
    private int startProgram(){
        if(runState == machineState.ready){
            runState = machineState.running;
            return 0;
        }   
        Debug.Log("Trying to start program when not ready, aborting");
        return -1;
    }

    /// <summary>
    /// Enters running from halted or ready and jumps to label; an unknown label is ignored by
    /// CmdGoto, so execution continues from the current CPL.
    /// </summary>
    private int startAt(string label){
        if(runState == machineState.halted || runState == machineState.ready){
            runState = machineState.running;
            CmdGoto (label);
            return 0;
        }
        return -1;
    }

    public int resume(){
        if(runState == machineState.suspended){
            runState = machineState.running;
            return 0;
        }
        return -1;
    }

    /// <summary>
    /// Halting discards all pending gosub return points and, if a gameEndingModule is on the same
    /// GameObject, calls its endGame.
    /// </summary>
    public int halt(){
        if(runState == machineState.running){
            gosubStack.Clear();
            runState = machineState.halted;
            gameEndingModule endingHandler = GetComponent<gameEndingModule>();
            if (endingHandler != null)
                endingHandler.endGame();
            return 0;
        }
        return -1;
    }

    /// <summary>
    /// Stops a suspended program; unlike halt, it does not call the ending module.
    /// </summary>
    private int abort(){
        if(runState == machineState.suspended){
            gosubStack.Clear();
            runState = machineState.halted;
            return 0;
        }
        return -1;
    }

    /// <summary>
    /// Rewinds a halted program to its first instruction row without reloading the file.
    /// </summary>
    private int reset(){
        if(runState == machineState.halted){
            gosubStack.Clear();
            CPL = 1;
            runState = machineState.ready;
            return 0;
        }
        return -1;
    }


    /// <summary>
    /// When the suspend command triggers this inside tick, that tick still advances CPL, so resume
    /// continues at the row after the suspend.
    /// </summary>
    public int suspend(){
        if(runState == machineState.running){
            runState = machineState.suspended;
            return 0;
        }
        return -1;
    }

    /// <summary>
    /// Searches from CPL to the end, then wraps from row 0 to CPL - 1, so among duplicate labels
    /// the next one at or after CPL wins: with 'loop' at rows 3 and 10 and CPL 5, row 10 is
    /// returned. Returns -1 when absent.
    /// </summary>
    private int lineNumberFromLabel(string destination){
        for(int i = CPL; i < program.Count; i++){
            if(program[i][clmLbl] == destination)
                return i;
        }

        for(int i = 0; i < Mathf.Min(CPL, program.Count); i++){
            if(program[i][clmLbl] == destination)
                return i;
        }

        return -1;
    }

    private void CmdGoto(string destination, string destinationProgramFile = ""){
        //flip programs if target is defined
        bool programSwitched = false;
        if(destinationProgramFile != string.Empty)
            programSwitched = loadProgram(destinationProgramFile);

        //interpret the destination, number is a line index, string should be a label
        int newCPL;
        if(int.TryParse(destination, out newCPL))
            newCPL--;
        else
            newCPL = lineNumberFromLabel(destination);

        // '0', negative numbers and unknown labels end here with CPL and lineskip unchanged, so
        // the tick advances normally.
        if(newCPL < 0){
            Debug.Log("Warning: Label/line '" + destination + "' does not exist, ignoring goto");
            return; 
        }

        // A jump to the current row in the same program is dropped; after a program switch, CPL
        // was reset to 1, so the same index is a real jump.
        if(!programSwitched && newCPL == CPL){
            Debug.Log("Received Goto at line " + CPL + " in file " + CPN + " that directs to the same line. Ignoring goto");
            return;
        }
        CPL = newCPL;
        // tick resets lineskip to 1 at its start, so when this is called from outside a tick the
        // target row still runs on the next tick.
        lineskip = 0;
    }

    /// <summary>
    /// Saves the current row and program name before jumping; the entry is pushed even when the
    /// jump is then ignored.
    /// </summary>
    private void cmdGosub(string destination, string destinationProgram = ""){
        gosubStack.Push(new gosubEntry(CPL, CPN));
        if(gosubStack.Count > 256){
            Debug.Log("Warning! " + gosubStack.Count + " gosubs called without a return. This is not recommended!");
        }
        CmdGoto(destination, destinationProgram);
    }

    /// <summary>
    /// Switches back to the saved program, which loadProgram skips when it is already loaded, then
    /// restores the saved row; tick's default lineskip of 1 then moves past the gosub row. An empty
    /// stack halts the machine.
    /// </summary>
    private void cmdReturn(){
        if(gosubStack.Count > 0){
            gosubEntry returnPoint = gosubStack.Pop();
            loadProgram(returnPoint.programName);
            CPL = returnPoint.lineNumber;
        }
        else halt();
    }

    //these retrieve the values of variables. It should cover when the variable is an int, a memory location or a mistake.
    private int intMemVal(string val){
        // Literal integers are used as they are; otherwise val is read as a varDB key, e.g. 'gold'
        // holding '12' gives 12. Empty input, unknown keys and non-numeric values all give 0.
        if(val == string.Empty) return 0;
        int retVal = 0;
        if(int.TryParse(val, out retVal))
            return retVal;
        if(memory != null)
            if(int.TryParse(memory.readDB(val), out retVal))
                return retVal;
        return 0;
    }

    //These two are for simple if statements which just compare two values
    private bool ifOperand(int l, string op, int r){
        // An unrecognised operator falls to the warning branch and makes the comparison false.
        bool retVal = false;
        if(op == "=" || op == "==")
            retVal = l == r;
        else if(op == "<")
            retVal = l < r;
        else if(op == "<=")
            retVal = l <= r;
        else if(op == ">")
            retVal = l > r;
        else if(op == ">=")
            retVal = l >= r;
        else if(op == "!=")
            retVal = l != r;
        else
            Debug.LogWarning("Symbol '" + op + "' not recognised at line " + CPL + ". 'if' will be handled as false.");
        return retVal;
    }

    private void cmdIf(int l, string op, int r){
        // A true test runs the next row as the conditional body; a false one sets lineskip to 2,
        // which skips that row.
        if(!ifOperand(l, op, r))
            lineskip = 2;
    }

    //Below are functions to handle more complex if-statements, with nestableparanthesis and logical operators
    private bool isNumber(char c){
        // '-' counts as a digit so negative literals like '-3' stay in one operand; letters do
        // not, so variable names must already have been replaced through hashtags.
        return ((c >= '0' && c <= '9') || c== '-');
    }
    private bool isCheckChar(char c){
        return (c == '=' || c == '<' || c == '>' || c == '!');
    }

    //this should find the position of the closing char for a certain brace or parenths or whatever
    private int findClosingChar(string subString, char opening, char closing){
        // subString[0] is taken as the opening character, so counting starts at index 1 with depth
        // 1. Returns the offset of the matching close, e.g. 5 for '(a(b))c', or -1 when depth
        // never returns to 0.
        int stepper = 1, stack = 1;
        for(; stepper < subString.Length; stepper++){
            if(subString[stepper] == opening)
                stack++;
            else if (subString[stepper] == closing)
                stack--;
            if(stack == 0)
                break;
        }
        if(stack != 0){
            Debug.LogWarning(CPL + "Not found closing '" + closing + "' on this level. Make sure you check for negative Length!");
            return -1;  
        }
        return stepper;
    }

    //This should take an operator-operand string ("x>=4") and return a true/false
    private bool ifOperandDecode(string s, ref int i){
        // Collects left operand, comparison characters and right operand from i, leaving i on the
        // first unconsumed character: '7>=4&...' gives '7', '>=' and '4' and stops at '&'. '&' and
        // '/' end the operand silently; any other character ends it with a warning.
        int numCount = 0;
        bool numbered = false;
        string[] numString = {string.Empty, string.Empty};
        string checkChar = string.Empty;
        while(i < s.Length){
            if(isNumber(s[i])){
                if(numCount == 1)
                    numbered = true;
                numString[numCount] += s[i];
            }
            else if (isCheckChar(s[i])){
                // A comparison character after the right operand has begun ends this operand.
                if (numbered)
                    break;
                numCount = 1;
                checkChar += s[i];
            }
            else{
                if(s[i] != '&' && s[i] != '/')
                    Debug.LogWarning(CPL + "Unexpected Char '" + s[i] + "' ending if-operand");
                break;
            }
            i++;
        }
        return(ifOperand(intMemVal(numString[0]), checkChar, intMemVal(numString[1])));
    }

    //instead of letting the parser do step by step instructions, I want it to do full brackets before returning to splitting them
    private bool ifStatement(string s){
        // Evaluates left to right with no precedence: '&' returns false at once if the result so
        // far is false, '/' returns true at once if it is true, and each operand or bracket
        // replaces the result. '(1=1/0=1)&2>3': the bracket returns true at its '/', '&'
        // continues, and 2>3 makes it false.
        bool retVal = false;
        int i = 0;
        while(i < s.Length){
            if(s[i] == '('){
                int steps = findClosingChar(s.Substring(i), '(', ')');
                if(steps == -1){
                    Debug.LogWarning(CPL + "Faulty brackets, aborting and returning false");
                    return false;
                }
                    // steps is the offset of the closing bracket from i, so the inner text
                    // excludes both brackets and i lands just after the closing one.
                    retVal = ifStatement(s.Substring(i+1, steps - 1));
                i = i + steps + 1;
            } else if(s[i] == '&'){
                if(!retVal)
                    return false;
                i++;
            }else if(s[i] == '/'){
                if(retVal)
                    return true;
                i++;
            }else if(isNumber(s[i])){
                retVal = ifOperandDecode(s, ref i);
            } else {
                Debug.Log(CPL + "Unexpected char: '"+ s[i] +"', ignoring");
                i++;
            }
        }
        return retVal;
    }

    /// <summary>
    /// Hashtag replacement turns '#x &gt;= 4' into '7 &gt;= 4' when x holds 7, and removing spaces
    /// leaves '7&gt;=4' for the digit-only parser. True with no true label falls through to the
    /// next row; false with no false label skips the next row, like the simple if.
    /// </summary>
    private void advancedCmdIf(string statement, string trueLabel, string falseLabel){
        statement = replaceHashtags(statement);
        statement = removeSpaces(statement);
        if(ifStatement(statement)){
            if(trueLabel != string.Empty)
                CmdGoto(trueLabel);
        }else{
            if(falseLabel != string.Empty)
                CmdGoto(falseLabel);
            else
                lineskip = 2;
        }
    }

    //these do calculations and do calculations
    private int cmdCalc(int l, string op, int r){
        // After a warning, an unknown operator gives 0, which tick stores into the target
        // variable.
        if(op == "+")
            return l + r;
        else if(op == "-")
            return l - r;
        else if(op == "*" || op == "x" || op == "X")
            return l * r;
        else if(op == "/")
            return l / r;
        else if(op == "mod" || op == "%")
            return l % r;
        Debug.LogWarning("Operator not recognised in calc, returning 0");
        return 0;
    }

    /// <summary>
    /// An r of 0 means a single bound, drawing between 0 and l; otherwise between l and r. The
    /// float is cast to int, which truncates toward zero.
    /// </summary>
    private int cmdRand(int l, int r){
        if(r == 0)
            return (int)Random.Range(0.0f, (float)l);
        else
            return (int)Random.Range((float)l, (float)r);
    }

    /// <summary>
    /// initialiseProgram sets ready so startProgram can return to running; lineskip 0 keeps CPL on
    /// row 1 of the new program, and CPN then becomes the requested name. If the load fails or
    /// names the current program, nothing changes and the current program continues.
    /// </summary>
    private void cmdLoad(string fileName){
        if(!initialiseProgram(fileName))
            return;
        startProgram();
        lineskip = 0;
        CPN = fileName;
    }

    //this catches the special -1 argument for things like text speed (def) or npc speed (-1 to clear)
    private int overrideParse(string arg){
        // An empty cell becomes -1, the value handlers receive for an omitted option; anything
        // else is resolved through intMemVal.
        if(arg == string.Empty){
            return -1;
        }
        return intMemVal(arg);
    }

    private bool isLetter(char c){
        return ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'));
    }

    private string removeIgnoreChar(string text){
        string retVal = string.Empty;
        foreach(char c in text){if(c != textIgnoreChar) retVal += c;
        }
        return retVal;
    }

    //this takes a string and looks for hashtags (#), this will look for the memory location right after (can unlimited in-and-out) and replace it with the memory value.
    private string replaceHashtags(string text){
        //unoptimised, I know!
        string retVal = string.Empty;
        // start marks the first character not yet copied; once no '#' remains after it, IndexOf
        // gives -1 and i becomes start - 1, ending the loop. For 'Hi #name!' with name holding
        // 'Ann', 'Hi ' is copied, 'Ann' replaces '#name', and '!' is appended after the loop.
        int start = 0;
        for(int i = text.IndexOf("#"); i>= start; i = start + text.Substring(start).IndexOf("#")){
            retVal += text.Substring(start, i-start);
            if(i >= text.Length - 1){
                    Debug.LogWarning(CPL + " Something went terribly wrong in hashtag replacing");
                break;
            }
            // len is one more than the name length, the name being the run of letters, digits and
            // '-' after '#'. If the run reaches the end of text, FindIndex gives -1 and len
            // becomes the rest of the string from '#', so the name is everything after it.
            int len = System.Array.FindIndex(text.Substring(i+1).ToCharArray(), delegate(char x){return(!isLetter(x) && !isNumber(x));} ) + 1;
            if(len <= 0)
                len = text.Substring(i).Length;
            string code = text.Substring(i+1, len - 1);
            // '#newLine' inserts a line break instead of a memory read; unknown names read as
            // empty from varDB.
            if(code != "newLine")
                retVal += memory.readDB(code);
            else
                retVal += "\n";
            start = i+len;
        }
        retVal += text.Substring(start);
        return retVal;
    }

    private string removeSpaces(string text){
        string retVal = string.Empty;
        for(int i = 0; i < text.Length; i++){
            if(text[i] != ' ')
                retVal += text[i];
        }
        return retVal;
    }

    //This should be a simple forward to the notifyHandler
    public void cmdNotify(string obj, string command, string value){
        if(notifyHandler != null)
            notifyHandler.sendNotify(obj, command, value);

    }

    /// <summary>
    /// Runs one row per call. It reads the cells by the header's column indices, executes the
    /// command, then advances CPL by lineskip. It halts at the end of the program or before a row
    /// with fewer cells than the header.
    /// </summary>
    public void tick(){
        if(runState != machineState.running){
            Debug.Log("Trying to tick when not running. Ignoring pulse");
            return;
        }

        lineskip = 1;

        if (CPL > program.Count) {     //if this happens, something is really wrong, halt the program
            Debug.LogWarning("Lines went wrong: CPL: " + CPL + "programSize:" + program.Count);
            halt ();
            return;
        }


        //copy values from program, for legibility
        List<string> line = new List<string>(program[CPL]);
        if(line.Count < 4){
            Debug.LogWarning("Trying to run faulty line, halting");
            halt();
            return;
        }
        string c = line[clmCmd];
        string a0 = line[clmArg[0]];
        string a1 = line[clmArg[1]];
        string a2 = line[clmArg[2]];
        string a3 = line[clmArg[3]];
        // Hashtags are replaced before ignore characters are removed, so that character is also
        // removed from inserted variable values.
        string text = (clmTxt < 0) ? string.Empty : removeIgnoreChar(replaceHashtags(line[clmTxt]));
        string speech = (clmSpk < 0) ? string.Empty : line[clmSpk];

        // this chain is basically a switch statement
        if (c == "setVar"){
            if(memory != null){
                // setVar stores arg1 when given, otherwise the localised text cell, so a stored
                // text can differ per locale.
                if(a1 != string.Empty){
                    memory.writeDB(a0, a1);
                } else {
                    memory.writeDB(a0, text);
                }
            }

        }else if(c == "goto"){
            CmdGoto(a0, a1);

        }else if(c == "gosub"){
            cmdGosub(a0, a1);

        }else if(c == "return"){
            cmdReturn();

        }else if(c == "if"){
            //eval if statements
            cmdIf(intMemVal(a0), a1, intMemVal(a2));

        }else if(c == "IF"){
            //complex if statements
            advancedCmdIf(a0, a1, a2);

        }else if(c == "calc"){
            // arg0 names the target variable, arg1 and arg3 are operands resolved through
            // intMemVal, and arg2 is the operator.
            if(memory != null)
                memory.writeDB(a0, cmdCalc(intMemVal(a1), a2, intMemVal(a3)));
        }else if(c == "rand"){
            if(memory != null)
                memory.writeDB(a0, cmdRand(intMemVal(a1), intMemVal(a2)));

        }else if(c == "pic"){
            // Empty optional arguments reach the visual handler as -1 through overrideParse.
            userInterface.setPic(a0, intMemVal(a1), overrideParse(a2), overrideParse(a3));

        }else if(c == "picClear"){
            userInterface.clearAllPics(overrideParse(a0), overrideParse(a1), overrideParse(a2));

        }else if(c == "txt"){
            if(soundHandler != null)
                soundHandler.setSpeech(speech);
            userInterface.setText(text, intMemVal(a0), overrideParse(a1), overrideParse(a2), overrideParse(a3));

        }else if(c == "char"){
            userInterface.setChar(a0, intMemVal(a1), text);

        }else if(c == "choiceClear"){       //legacy support
            userInterface.choiceClear(intMemVal(a0));

        }else if(c == "choiceBuild"){
            userInterface.choiceBuild(intMemVal(a0), intMemVal(a1), text);

        }else if(c == "choiceBuildHTTP"){       //added for backwards compatibility, since standard has the same line/lineskip for both http and normal jumps now
            userInterface.choiceBuildHTTP(a0, intMemVal(a1), text);
            
        }else if(c == "choiceBuildSlider"){
            userInterface.choiceBuildSlider(intMemVal(a0), a0, intMemVal(a1), text, a2);

        }else if(c == "choiceGive"){ //because imagehandling changed, there's no way to change an already made choice
            userInterface.choiceGive(a0, text, intMemVal(a1), overrideParse(a2), overrideParse(a3), -1);

        }else if(c == "choiceHide"){
            userInterface.choiceHide(intMemVal(a0));

        }else if(c == "hide"){
            userInterface.hide ();
            
        }else if(c == "reveal"){
            userInterface.reveal();

        }else if(c == "music"){
            if(soundHandler != null)
                soundHandler.setMusic(a0);

        }else if(c == "sfx"){
            if(soundHandler != null)
                soundHandler.setEffect(a0);

        }else if(c == "notify"){
            cmdNotify(a0, a1, a2);

        }else if(c == "notifyAccept"){
            if(incomingHandler != null)
                incomingHandler.notifyAccept(a0, intMemVal(a1));

        }else if(c == "locale"){
            // Without arg0, both columns return to defaultLocale; an arg1 of 'spk' or 'text'
            // changes only that column.
            if(a0 == string.Empty)
                setLocale(defaultLocale);
            else if(a1 == string.Empty)
                setLocale(a0);
            else if(a1 == "spk")
                setLocale(a0, localeType.speech);
            else if(a1 == "text")
                setLocale(a0, localeType.text);
            else
                Debug.LogWarning("Stuff went wrong in Locale handling");

        }else if(c == "load"){
            cmdLoad(a0);

        }else if(c == "halt"){
            halt();

        }else if(c == "suspend"){
            suspend();
            
        }else if(c == "wait"){
            if(userInterface != null)
                userInterface.userWait(intMemVal(a0), overrideParse(a1));

        }else if(c == "gameSave"){
            if(saveGameHandler != null)
                saveGameHandler.gameSave(a0);

        }else if(c == "gameLoad"){
            if(saveGameHandler != null)
                saveGameHandler.gameLoad(a0);

        }else if (c == "achievement"){
            if(achievementHandler != null)
                achievementHandler.unlockAchievement(a0);
            else
                Debug.LogWarning("No achievement handler assigned, achievement not recorded!");

        }else if(c != string.Empty)
            Debug.Log("Command '" + c + "' at line " + CPL + " unknown, ignoring");

        // After a halt, CPL stays on the row that halted instead of advancing.
        if(runState == machineState.halted)     //this makes sure this is skipped when halting, to save cycles
            return;

        //default is 1, if to skips one ahead, goto makes it zero
        CPL = CPL + lineskip;

        // Running past the last row halts, which also calls the game ending module if present.
        if(CPL >= program.Count){
                halt();
            return;
        }

        //check if next line is readable
        if (program[CPL].Count < program[0].Count){
            Debug.Log("anticipated bad line: " + CPL+", halting");
            halt();
            return;
        }
    }

    //support functions
    public void setMemVal(string var, int val){
        if (memory != null)
            memory.writeDB (var, val);
    }

    public void setMemVal(string var, string val){
        if (memory != null)
            memory.writeDB (var, val);
    }

    /// <summary>
    /// Lets other components jump into a program, optionally as a gosub. It then sets runState to
    /// running from any state while CPL is inside the program, without going through startProgram
    /// or resume.
    /// </summary>
    public void notifyCommandHandling(string programName, string labelName, bool gosub = false){
        if(gosub)
            cmdGosub(labelName, programName);
        else
            CmdGoto(labelName, programName);
        if(runState != machineState.running && CPL < program.Count)
            runState = machineState.running;
    }

    //=========---------kicking off the updates================
    void Update () {
        if(runState == machineState.running){
            if(tickUpdateOn == tickUpdateMoment.unityUpdate)
                tick ();
            else if(tickUpdateOn == tickUpdateMoment.CPUTime){
                // In CPUTime mode, the script runs within one frame until a command halts or
                // suspends it.
                while (runState == machineState.running){
                    tick ();
                }
            }
        }
    }
}
