/*
 * Declares the contract for an obsolete record object that builds SQL select and join fragments,
 * fills itself from an IDataReader through Construction, reports in Modifier whether its values
 * changed, and turns its state into replication Instructions through InstructionWrite.
 */
using System;

using System.Data;
using System.Collections.Generic;
using RepGestionBase.Replication;
using TemplateObjet;
using RepGestionSQL;

namespace GestionBase.ClassWrite
{
	[Obsolete]
	public interface ITClassWrite : IAutoObject, ICloneable, IComparable
	{
		// 0 _ Ne pas Oublier _______________________

		bool Modifier { get; }
		List<ChampTCW> ListChamps { get; }

        string Conditions { get; set; }
        string AliasTable { get; set; }
        string Jointure { get; set; }
        string AddOn { get; set; }
        string AddJoin { get; set; }
		SQLDirectReader Traitment { get; set; }
   
        Instruction Instruction { get; }
        bool IsCreateInstruction();
		Instructions InstructionWrite();

		string SqlChamp();
		/// <summary>
		/// Cpt is passed by reference, so whatever the implementation does to it is seen by the
		/// caller after the call.
		/// </summary>
		string SqlJoin(ref int Cpt);
        string SqlJoin(string TableLien, string No_Lien, ref int Cpt);
		string GetNameTable();
		void Construction(IDataReader Reader, HashTableClone ListeChampRequete, List<ITClassWrites> ListSDs);
		void ExecuteReader();
		string GetAliasTable();
		void Read(string Conditions);
		string ReturnLien(string LienRef);
		void ForceNew();
		bool IsGetModif();
		object CloneLecture();
		IDbConnection GetConnection();
	}
}
