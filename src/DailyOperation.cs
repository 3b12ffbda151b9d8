/*
 * Tracks a daily task whose progress advances when a game event matches a configured rule. The
 * Init variants fill the fields from a server JSON record, from plain values or from another
 * operation. Each variant rebuilds two lookup tables: comparison operators keyed by name, and
 * extractors that read one field from an event JSON. For each event, UpdateProgress runs
 * DoComparison, which extracts a value, compares it with the stored requirement value, and on a
 * match adds one to progress and posts the new total to the server. Events stop counting once the
 * target is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using I2.Loc;
using UnityEngine;

/// <summary>
/// Parsed from the operation's requirement string through ToolKit.TryParseEnum; this class stores
/// and copies it, but no comparison branches on it.
/// </summary>
public enum RequirementType {
	NONE,
	KILLED,
	PLAYED,
	WON,
	SPOTTED,
	WIN,
	DEPLOYED,
    SENT,
    SEND,
    DEBUGREQ,
	USE_UNITS,
	USE_COMMANDS,
	PLAY_BATTLE,
	kill_type
}
	
public class DailyOperation {
    
    /// <summary>
    /// Default id, and the value Init(JSONObject) receives when "operationId" is absent; in that
    /// case the rest of the operation is left unset.
    /// </summary>
    public const int INVALID_OPERATION_ID = -1;
	/// <summary>
	/// WasUpdated turns true on the first counted event and nothing here clears it. PreviousValue
	/// is progress before the latest step, e.g. 2 when progress goes from 2 to 3.
	/// </summary>
	public bool WasUpdated=false;
	public float PreviousValue=0;
	
	//base
    public int id = INVALID_OPERATION_ID;
    public string name;
    public int targetProgress;
    public int progress;

	//rewards
	public int rewardAmount;
	public InGameCurrency rewardType;
    public string description;
    public string DisplayName;
    public string DisplayDescription;

	//requirments
	public RequirementType requirement;
    /// <summary>
    /// Right-hand operand of every comparison: an int or string when read from JSON, or any object
    /// when passed to the plain-value Init.
    /// </summary>
    object requirement_comparasion_value;
    /// <summary>
    /// Key into extraFuncs, or "NONE". DoComparison calls CompareTo on it, so it must not be null;
    /// the empty default matches no event.
    /// </summary>
    private string comparasionMethod = string.Empty;
    protected string requirement_comparasionType;
    protected string requirement_comparasionValueType;
    /// <summary>
    /// Latched by UpdateProgress or InitOperationProgress once the target is reached; after that,
    /// events are ignored.
    /// </summary>
    protected bool _isCompleted = false;

    Delegate comparasionFunction;

    /// <summary>
    /// Operators keyed both by symbol and by word, so "&lt;" and "Less Than" run the same method.
    /// </summary>
    Dictionary<string, Delegate> extraFuncs = new Dictionary<string, Delegate>();
    /// <summary>
    /// Extractors that pull the compared value out of an event JSON, keyed by value-type name.
    /// </summary>
    Dictionary<string, Delegate> comparasionValueTypes = new Dictionary<string, Delegate>();

    /// <summary>
    /// Key strings for comparasionValueTypes. InitExtraFuncs uses CARD_TYPE and MATCH_TYPE through
    /// this class and writes the other keys as literals.
    /// </summary>
    public static class ComparasionMethodValue
    {
		public const string COST = "COST";
		public const string CARD_TYPE = "CARD_TYPE";
        public const string WIN_BY = "WIN_BY";
        public const string IS_BUILDNG = "IS_BUILDING";
        public const string IS_VEHICLE = "IS_VEHICLE";
        public const string MATCH_TYPE = "MATCH_TYPE";
        public const string OFFICER_TYPE = "OFFICER_TYPE";
    }

    public DailyOperation()
    {

    }

    public DailyOperation(JSONObject json)
    {
        Init(json);
    }

	/// <summary>
	/// Builds an operation from plain values. id is not set here, so it stays at
	/// INVALID_OPERATION_ID unless assigned afterwards.
	/// </summary>
	public void Init(string name,string description,string requirement,string comparasionType,string comparasionValueType,object requirementValue, int targetProgress, int rewardAmount, string rewardType)
    {
		this.name = name;
		this.description = description;
		this.rewardAmount = rewardAmount;
		this.targetProgress = targetProgress;

        ToolKit.TryParseEnum(ref this.requirement, requirement);
        ToolKit.TryParseEnum(ref this.rewardType, rewardType);

        InitExtraFuncs();
        comparasionMethod = comparasionType; // required one
        requirement_comparasionValueType = comparasionValueType; // required one
        requirement_comparasion_value = requirementValue; // required one
	}

    /// <summary>
    /// An operation without "operationId" keeps the empty tables from the field initialisers and an
    /// empty comparasionMethod, so it never matches an event.
    /// </summary>
    public void Init(JSONObject operationJson)
    {
        id = operationJson.GetInt("operationId", INVALID_OPERATION_ID);
        if (id == INVALID_OPERATION_ID)
        {
            return;
        }
        // Localized text takes priority: for id 12 the key is "DailyOperations/12_NAME", and the
        // JSON name is used only when that lookup returns null or empty.
        DisplayName = ScriptLocalization.Get("DailyOperations/" + id + "_NAME");
        DisplayDescription = ScriptLocalization.Get("DailyOperations/" + id + "_DESCRIPTION");

        this.name = !string.IsNullOrEmpty(DisplayName) ? DisplayName : operationJson.GetString("name", string.Empty);
        this.description = !string.IsNullOrEmpty(DisplayDescription) ? DisplayDescription : operationJson.GetString("description", string.Empty);
        this.rewardAmount = operationJson.GetInt("reward_amount", 0);
        ToolKit.TryParseEnum(ref this.rewardType, operationJson.GetString("reward_type", string.Empty));
        this.targetProgress = operationJson.GetInt("requirement_how_many_times", 0);

        InitExtraFuncs();
        ToolKit.TryParseEnum(ref this.requirement, operationJson.GetString("requirement", string.Empty));
        requirement_comparasionValueType = operationJson.GetString("requirement_value_type_method", string.Empty); // required one
        comparasionMethod = operationJson.GetString("requirement_comparasion_method", string.Empty); // required one



        // The requirement value keeps its JSON kind: a number becomes an int and a string stays a
        // string. Any other kind leaves the field as it was.
        if (operationJson["requirement_comparasion_value"].IsNumber)
        {
            requirement_comparasion_value = operationJson.GetInt("requirement_comparasion_value", 0); // required one
        }
        else if (operationJson["requirement_comparasion_value"].IsString)
        {
            requirement_comparasion_value = operationJson.GetString("requirement_comparasion_value", String.Empty); // required one
        }

    }

    /// <summary>
    /// Copies the rule and reward but not progress, completion or display texts. It rebuilds the
    /// tables so their delegates call this instance's methods.
    /// </summary>
    public void Init(DailyOperation op)
    {
        id = op.id;
        name = op.name;
        description = op.description;
        rewardAmount = op.rewardAmount;
        rewardType = op.rewardType;
        InitExtraFuncs();
        comparasionMethod = op.comparasionMethod; // required one
        requirement_comparasionValueType = op.requirement_comparasionValueType; // required one
        requirement_comparasion_value = op.requirement_comparasion_value; // required one
        targetProgress = op.targetProgress;
        requirement = op.requirement;

    }

    /// <summary>
    /// Reads progress directly rather than _isCompleted; with targetProgress 0 it is true from the
    /// start.
    /// </summary>
    public bool IsCompleted()
    {
        return (progress >= targetProgress);
    }
    
    /// <summary>
    /// Replaces both tables on every call, so calling Init again does not raise duplicate-key
    /// errors from Add.
    /// </summary>
    void InitExtraFuncs()
    {
        extraFuncs = new Dictionary<string, Delegate>();
        extraFuncs.Add("<",          new Func<object, object, bool>(LessThan));
        extraFuncs.Add("Less Than",          new Func<object, object, bool>(LessThan));
        extraFuncs.Add(">",          new Func<object, object, bool>(GreaterThan));
        extraFuncs.Add("Greater Than",          new Func<object, object, bool>(GreaterThan));
        extraFuncs.Add("==",         new Func<object, object, bool>(Equal));
        extraFuncs.Add("Equals",         new Func<object, object, bool>(Equal));
        extraFuncs.Add(">=", new Func<object, object, bool>(GreaterOrEqual));
        extraFuncs.Add("Greater Or Equal", new Func<object, object, bool>(GreaterOrEqual));
        extraFuncs.Add("<=", new Func<object, object, bool>(LessOrEqual));
        extraFuncs.Add("Less Or Equal", new Func<object, object, bool>(LessOrEqual));
        extraFuncs.Add("TYPE", new Func<object, object, bool>(TypeComparasion));
        extraFuncs.Add("Card_Type_Contains", new Func<object, object, bool>(CardType_Contains));

        comparasionValueTypes = new Dictionary<string, Delegate>();
        comparasionValueTypes.Add("COST", new Func<JSONObject,int>(GetCostValue));
		comparasionValueTypes.Add(ComparasionMethodValue.CARD_TYPE,new Func<JSONObject,string>(GetCardType));
        comparasionValueTypes.Add("WIN_BY",new Func<JSONObject, string>(GetWinBy));
        comparasionValueTypes.Add("IS_VEHICLE", new Func<JSONObject, bool>(GetIsVehicle));
        comparasionValueTypes.Add("IS_BUILDING", new Func<JSONObject, bool>(GetIsBuilding));
        comparasionValueTypes.Add("OFFICER_TYPE",new Func<JSONObject, string>(GetOfficerType));
        comparasionValueTypes.Add(ComparasionMethodValue.MATCH_TYPE, new Func<JSONObject, string>(GetMatchType));
    }

    static Dictionary<Type, Delegate> ObjectConverter = new Dictionary<Type, Delegate>() {
            { typeof(int), new Func<object, int>(ConvertToInt) }
        };
    static int ConvertToInt(object convert)
    {
        if (convert.GetType() == typeof(int))
        {
            return Convert.ToInt32(convert);
        }

        return 0;
    }

    /// <summary>
    /// Sets progress and marks the operation completed when a restored progress is already at or
    /// past the target.
    /// </summary>
    internal void InitOperationProgress(int currentProgress)
    {
        progress = currentProgress;
        _isCompleted = progress >= targetProgress;
    }

    /// <summary>
    /// Counts at most one step per event and reports the new total at once. Example: target 3 and
    /// progress 2, then a matching event gives progress 3, sends the request and latches the
    /// operation complete.
    /// </summary>
    public virtual void UpdateProgress(JSONObject jsonObject)
	{
        if (_isCompleted)
            return;

        if (DoComparison(jsonObject))
        {
            PreviousValue = progress;
            progress++;

            JSONObject updateProgressObject = new JSONObject();
            updateProgressObject.AddField("operationId", id);
            updateProgressObject.AddField("progress", progress);

            JSONObject operationBundle = new JSONObject();
            operationBundle.AddField("bundle", updateProgressObject);
            // Sent with no callbacks, so the local count advances whether or not the server
            // accepts it.
            NetworkRequestManager.Instance.Request("/player/updateDailyOperation/" + ProfileManager.m_PlayerId, operationBundle, null, null);
            WasUpdated = true;
            if (progress >= targetProgress)
            {
                _isCompleted = true;
            }
        }
	}

    /// <summary>
    /// Each extractor reads the event key with the same name as its table entry. For a null event
    /// it returns an empty string, false or 0, and it passes that same value to the getter as the
    /// default.
    /// </summary>
    protected virtual string GetMatchType(JSONObject jsonObject)
    {
        if (jsonObject == null)
            return string.Empty;
        
        return jsonObject.GetString("MATCH_TYPE", string.Empty);
    }
    protected virtual string GetOfficerType(JSONObject jsonObject)
    {
        if (jsonObject == null)
            return string.Empty;

        return jsonObject.GetString("OFFICER_TYPE",string.Empty);
    }

    protected virtual bool GetIsVehicle(JSONObject jsonObject)
    {
        if (jsonObject == null)
            return false;

       return jsonObject.GetBool("IS_VEHICLE", false);
    }

    protected virtual bool GetIsBuilding(JSONObject jsonObject)
    {
        if (jsonObject == null)
            return false;

        return jsonObject.GetBool("IS_BUILDING",false);
    }

    protected virtual string GetWinBy(JSONObject jsonObject)
    {
        if (jsonObject == null)
            return string.Empty;

        return jsonObject.GetString("WIN_BY", string.Empty);
    }

	protected virtual string GetCardType(JSONObject jsonObject)
	{
        if (jsonObject == null)
            return string.Empty;
        
        return jsonObject.GetString("CARD_TYPE", string.Empty);
	}

    protected virtual int GetCostValue(JSONObject jsonObject)
    {
        if (jsonObject == null)
            return 0;

        return jsonObject.GetInt("COST",0);
    }

    /// <summary>
    /// An unknown value type rejects every event unless the method is "NONE"; "NONE" accepts every event, and an
    /// unknown method name rejects every event.
    /// </summary>
    protected bool DoComparison(JSONObject comparasionObject)
    {
        // The extracted value is boxed by DynamicInvoke; it is null when the value type names no
        // extractor.
        var convertedObject = requirement_comparasionValueType != null && comparasionValueTypes.ContainsKey(requirement_comparasionValueType) ? comparasionValueTypes[requirement_comparasionValueType].DynamicInvoke(comparasionObject) : null;
        if (comparasionMethod.CompareTo("NONE") != 0 && extraFuncs.ContainsKey(comparasionMethod) && convertedObject != null)
        {
            // The event value is the left operand and the requirement the right. Example: type
            // COST, method ">=", requirement 3 and event COST 4 give GreaterOrEqual(4, 3), which
            // is true.
            if ((bool)extraFuncs[comparasionMethod].DynamicInvoke(convertedObject, requirement_comparasion_value))
            {
                return true;
            }
        }
        else if (comparasionMethod.CompareTo("NONE") == 0)
        {
            // if comparasionkeys is none
            return true;
        }

        return false;
    }

    /// <summary>
    /// Case-sensitive substring test of the event's card type against the requirement, e.g. "AB"
    /// contains "B". Any non-string operand gives false.
    /// </summary>
    protected virtual bool CardType_Contains(object type1, object type2)
    {
        // object type1 should be String
        // object type2 should be String
        if (type1.GetType() == typeof(string) && type2.GetType() == typeof(string))
        {
            return ((string)type1).Contains((string)type2);
        }
        return false;
    }

    /// <summary>
    /// Compares only runtime types: 5 and 9 match, while 5 and "5" do not.
    /// </summary>
    protected virtual bool TypeComparasion(object type1, object type2)
    {
        // both has to be same type
        return type1.GetType() == type2.GetType();
    }

    /// <summary>
    /// Two ints compare numerically, and a string requirement compares through the culture-aware
    /// string.CompareTo. Other mixes give false.
    /// </summary>
    protected virtual bool LessThan(object a, object b)
    {
        if (a.GetType() == typeof(int) && b.GetType() == typeof(int))
        {
            return ((int)a < (int)b);
        }
        else if (b.GetType() == typeof(float) && b.GetType() == typeof(float))
        {
            return ((float)a < (float)b);
        }
        else if (b.GetType() == typeof(string))
        {
            return ((string)a).CompareTo((string)b) < 0;
        }
        else
        {
            return false;
        }
    }
    protected virtual bool LessOrEqual(object a, object b)
    {
        if (a.GetType() == typeof(int) && b.GetType() == typeof(int))
        {
            return ((int)a <= (int)b);
        }
        else if (b.GetType() == typeof(float) && b.GetType() == typeof(float))
        {
            return ((float)a <= (float)b);
        }
        else if (b.GetType() == typeof(string))
        {
            return ((string)a).CompareTo((string)b) <= 0;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// An int event value against a string requirement is converted with Convert.ToInt32, so 4
    /// against "3" matches and a non-numeric string throws FormatException.
    /// </summary>
    protected virtual bool GreaterOrEqual(object a, object b)
    {
        if (a.GetType() == typeof(int) && b.GetType() == typeof(string)) 
            return ((int)a >= (int)Convert.ToInt32(b));

        else if (a.GetType() == typeof(int) && b.GetType() == typeof(int))
        {
            return ((int)a >= (int)b);
        }
        else if(b.GetType() == typeof(float) && b.GetType() == typeof(float))
            return ((float)a >= (float)b);
        return false;
    }
    /// <summary>
    /// A string requirement falls through to false here.
    /// </summary>
    protected virtual bool GreaterThan(object a, object b)
    {
        if (a.GetType() == typeof(int) && b.GetType() == typeof(int))
        {
            return ((int)a > (int)b);
        }
        else if (b.GetType() == typeof(float) && b.GetType() == typeof(float))
            return ((float)a > (float)b);
		
        return false;
    }
    /// <summary>
    /// A bool event value against a string requirement goes through bool.TryParse, which ignores
    /// case, so true matches "True" and unparseable text gives false. Every other pair uses
    /// object.Equals, where int 3 equals int 3 but not "3".
    /// </summary>
    protected virtual bool Equal(object a, object b)
    {
		if (a.GetType() == typeof(bool) && b.GetType() == typeof(string))
        {
            try
            {
                bool x = false;
                bool canConvert = bool.TryParse((string)b, out x);

                if (canConvert)
                    return ((bool)a == x);
                else
                    return false;
            }
            catch(Exception e)
            {
                Debug.LogError("@DailyOperation Equals " + e.Message);
            }
        }
		
		return a.Equals(b);
    }

    
}
