/*
 * Readers and writers for the structs that travel as command and RPC arguments, field by field in
 * declaration order: floats and strings as they are, ints packed, enums as plain ints, bools as bytes.
 * Sender and receiver must share these layouts.
 */
using CharacterModule;
using CommandModule;
using UnityEngine.Networking;

namespace Unity
{
	/// <summary>
	/// Pairs of read and write methods, one pair for each struct: each reader must take fields in
	/// exactly the order and encoding its writer uses, so adding, removing or reordering a field
	/// means changing both methods together, on both ends of the connection.
	/// </summary>
	public static class GeneratedNetworkCode
	{
		/// <summary>
		/// Reads ten four-byte floats in the same order _WriteOfficerBattlePerk_None writes them;
		/// the struct starts from default and every field is then overwritten.
		/// </summary>
		public static Officer.OfficerBattlePerk _ReadOfficerBattlePerk_None(NetworkReader reader)
		{
			Officer.OfficerBattlePerk result = default(Officer.OfficerBattlePerk);
			result.InfantryDamageInrcease = reader.ReadSingle();
			result.VehicleDamageIncrease = reader.ReadSingle();
			result.BuildingDamageIncrease = reader.ReadSingle();
			result.InfantryHealthIncrease = reader.ReadSingle();
			result.VehicleHealthIncrease = reader.ReadSingle();
			result.BuildingHealthIncrease = reader.ReadSingle();
			result.InfantryConditionDamage = reader.ReadSingle();
			result.VehicleConditionDamage = reader.ReadSingle();
			result.BuildingConditionDamage = reader.ReadSingle();
			result.ConditionDamageInterval = reader.ReadSingle();
			return result;
		}

		public static void _WriteOfficerBattlePerk_None(NetworkWriter writer, Officer.OfficerBattlePerk value)
		{
			writer.Write(value.InfantryDamageInrcease);
			writer.Write(value.VehicleDamageIncrease);
			writer.Write(value.BuildingDamageIncrease);
			writer.Write(value.InfantryHealthIncrease);
			writer.Write(value.VehicleHealthIncrease);
			writer.Write(value.BuildingHealthIncrease);
			writer.Write(value.InfantryConditionDamage);
			writer.Write(value.VehicleConditionDamage);
			writer.Write(value.BuildingConditionDamage);
			writer.Write(value.ConditionDamageInterval);
		}

		public static MatchAnalyticsData _ReadMatchAnalyticsData_None(NetworkReader reader)
		{
			MatchAnalyticsData result = default(MatchAnalyticsData);
			result.MatchId = reader.ReadString();
			// Packed values are read as uint and cast back to int; the unchecked cast restores
			// negatives, so a written -1 arrives as 4294967295 and becomes -1 again.
			result.MatchTimeRemaining = (int)reader.ReadPackedUInt32();
			result.NMLLeftSectionOwnerTeam = (int)reader.ReadPackedUInt32();
			result.NMLRightSectionOwnerTeam = (int)reader.ReadPackedUInt32();
			result.Team_0_Id = reader.ReadString();
			result.Team_1_Id = reader.ReadString();
			result.Team_0_Medals = (int)reader.ReadPackedUInt32();
			result.Team_1_Medals = (int)reader.ReadPackedUInt32();
			result.Team_0_HQHealth = (int)reader.ReadPackedUInt32();
			result.Team_1_HQHealth = (int)reader.ReadPackedUInt32();
			return result;
		}

		public static void _WriteMatchAnalyticsData_None(NetworkWriter writer, MatchAnalyticsData value)
		{
			writer.Write(value.MatchId);
			// Casting to uint keeps the bits of a negative value such as -1, but the value then
			// takes the longest packed form of five bytes, while small non-negative values such as
			// 0 or 1 take one byte.
			writer.WritePackedUInt32((uint)value.MatchTimeRemaining);
			writer.WritePackedUInt32((uint)value.NMLLeftSectionOwnerTeam);
			writer.WritePackedUInt32((uint)value.NMLRightSectionOwnerTeam);
			writer.Write(value.Team_0_Id);
			writer.Write(value.Team_1_Id);
			writer.WritePackedUInt32((uint)value.Team_0_Medals);
			writer.WritePackedUInt32((uint)value.Team_1_Medals);
			writer.WritePackedUInt32((uint)value.Team_0_HQHealth);
			writer.WritePackedUInt32((uint)value.Team_1_HQHealth);
		}

		public static CharData _ReadCharData_None(NetworkReader reader)
		{
			CharData result = default(CharData);
			// Enums travel as fixed four-byte ints, not packed, so the writer must use
			// Write((int)...) and not WritePackedUInt32 or the remaining fields shift.
			result.squadType = (CharacterManager.SquadTypes)reader.ReadInt32();
			result.characterType = (CharacterManager.CharacterTypes)reader.ReadInt32();
			result.level = (int)reader.ReadPackedUInt32();
			result.rank = (int)reader.ReadPackedUInt32();
			result.characterCount = (int)reader.ReadPackedUInt32();
			result.buildingId = (int)reader.ReadPackedUInt32();
			// The three flags come last, one byte each, in the order isBot, isBoss,
			// isReinforcements, matching _WriteCharData_None.
			result.isBot = reader.ReadBoolean();
			result.isBoss = reader.ReadBoolean();
			result.isReinforcements = reader.ReadBoolean();
			return result;
		}

		public static void _WriteCharData_None(NetworkWriter writer, CharData value)
		{
			// Write order here is the read order in _ReadCharData_None: two fixed ints, four
			// packed ints, three bools.
			writer.Write((int)value.squadType);
			writer.Write((int)value.characterType);
			writer.WritePackedUInt32((uint)value.level);
			writer.WritePackedUInt32((uint)value.rank);
			writer.WritePackedUInt32((uint)value.characterCount);
			writer.WritePackedUInt32((uint)value.buildingId);
			writer.Write(value.isBot);
			writer.Write(value.isBoss);
			writer.Write(value.isReinforcements);
		}

		public static CommandData _ReadCommandData_None(NetworkReader reader)
		{
			CommandData result = default(CommandData);
			// Same layout rules as CharData: the enum as a fixed int first, then the three packed
			// counts.
			result.commandType = (CommandManager.CommandTypes)reader.ReadInt32();
			result.level = (int)reader.ReadPackedUInt32();
			result.rank = (int)reader.ReadPackedUInt32();
			result.agentCount = (int)reader.ReadPackedUInt32();
			// isBot is read before isBuilding; swapping the two writes in _WriteCommandData_None
			// would swap the flags without any error.
			result.isBot = reader.ReadBoolean();
			result.isBuilding = reader.ReadBoolean();
			return result;
		}

		public static void _WriteCommandData_None(NetworkWriter writer, CommandData value)
		{
			writer.Write((int)value.commandType);
			writer.WritePackedUInt32((uint)value.level);
			writer.WritePackedUInt32((uint)value.rank);
			writer.WritePackedUInt32((uint)value.agentCount);
			// The flags follow the packed counts, one byte each, as _ReadCommandData_None expects.
			writer.Write(value.isBot);
			writer.Write(value.isBuilding);
		}
	}
}
