/*
 * Inserts or reconciles a row of the `code` table and links it to a criterion and size pair
 * through `critcode`, optionally with a `dispotaille` number. `_WriteSql` first turns a pending
 * critmod magic ID into a value, converts critmod, libtaille and dispotaille to internal numbers,
 * and fills in a missing dispotaille by lookup, pushing it into a leading `critcode` child. It
 * then searches for existing rows with the same trimmed code text and type. With none it inserts
 * or updates via `_InsertToUpdate`; with one it relinks, or deletes the other code and reinserts;
 * with several it deletes those with other criteria and inserts only if none matched.
 * `_LienCritCode` queues the child inserts, and the three properties expose the pending state as
 * XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data;
using logger;
using RepCommon;

namespace RepGestionBase.Replication
{
    public class InstGencodMagic : InstructionInsert
    {
        /// <summary>
        /// Non-zero means the critmod is still a magic ID that must be resolved from the
        /// operation's dictionary at write time.
        /// </summary>
        uint _idCritmod = 0;
        string _No_CritMod = "";
        string _No_LibTaille = "";

        public InstGencodMagic() : base() { }
        /// <summary>
        /// The critmod is kept as its literal value when one is set; otherwise only its magic ID is
        /// stored for later resolution.
        /// </summary>
        public InstGencodMagic(Fields fields, MagicField MagicCritMod, long No_LibTaille) : base("code", fields)
        {
            if (MagicCritMod.Value != "")
                _No_CritMod = MagicCritMod.Value;
            else
                idCritmod = MagicCritMod.MagicID;
            _No_LibTaille = No_LibTaille.ToString();
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            var MyContexte = GetContexteMetier(Operation);
            var NR = new NoReturn(this, this.Table);

            // Keys are switched before `no_code` is read; the marker `%nil%` is then treated as no
            // code number.
            this._ChangeNumeroKey();
            string NoCode = _Fields.ValeurChamp("no_code");
            if (NoCode == "%nil%")
                NoCode = "";

            // Resolution du magic du critere si present
            if (idCritmod != 0)
            {
                // A missing ID throws `UEG_Exception` naming the table and `no_critmod`. Once
                // found, the ID is reset to 0 so a later write uses the stored value without
                // another lookup.
                if (Operation._EspaceOperation._DicMagic.ContainsKey(idCritmod))
                {
                    _No_CritMod = Operation._EspaceOperation._DicMagic[idCritmod].Valeur;
                    idCritmod = 0;
                }
                else
                    throw new UEG_Exception(16777373, new object[] { this.Table, "no_critmod" });
            }
            // Both criteria are converted through `_ReturnRNoInterne` against their own tables
            // before being used in SQL and comparisons.
            _No_CritMod = _ReturnRNoInterne("no_critmod", _No_CritMod, "critmod", null);
            _No_LibTaille = _ReturnRNoInterne("no_libtaille", _No_LibTaille, "libtaille", null);

            long? NumeroDispo = null;
            string NoDispoTaille = _Fields.ValeurChamp("no_dispotaille");
            if (NoDispoTaille != null && NoDispoTaille != "")
            {
                NoDispoTaille = _ReturnRNoInterne("no_dispotaille", NoDispoTaille, "dispotaille", null);
                // A value that cannot be converted is ignored, leaving `NumeroDispo` null so the
                // lookup below runs instead.
                try
                {
                    NumeroDispo = Convert.ToInt64(NoDispoTaille);
                }
                catch { }
            }
            if (!NumeroDispo.HasValue)
            {
                // Every row read overwrites `NumeroDispo`, so with several matches the last one
                // wins; with none it stays null.
                MyContexte.SQLReader(String.Format("SELECT DISTINCT no_dispotaille FROM dispotaille WHERE no_libtaille = {0} and no_critmod = {1}", _No_LibTaille, _No_CritMod), delegate (RepGestionSQL.SQLReaderResult data)
                {
                    NumeroDispo = data.DataReader.GetInt64(0);
                }
                );
            }
            // The dispotaille number is only passed on when the first child instruction targets
            // `critcode` and is an `InstInsLien` or an `InstInsertLienMagic`.
            if (NumeroDispo.HasValue && _Instructions.Count > 0 && _Instructions[0].Table == "critcode")
            {
                if (_Instructions[0] is InstInsLien)
                    ((InstInsLien)_Instructions[0]).Fields.Add(new Field("no_dispotaille", NumeroDispo));
                else if (_Instructions[0] is InstInsertLienMagic)
                    ((InstInsertLienMagic)_Instructions[0]).Fields.Add(new Field("no_dispotaille", NumeroDispo));
            }

            // Verifier que le code n'a pas deja ete associe a un autre article
            TTypeDeCode type = (TTypeDeCode)Convert.ToInt32(_Fields.ValeurChamp("type"));
            // The code is trimmed and stripped of leading zeros, e.g. " 00123 " becomes "123"; an
            // all-zero code becomes empty and goes to the empty-code branch.
            string code = _Fields.ValeurChamp("code").Trim().TrimStart(new char[] { '0' });
            string sql = "";
            if (code != "")
            {
                // The LEFT JOIN still returns a code that has no `critcode` row; quotes in the
                // code are doubled and the type is compared as its integer value.
                sql = String.Format("SELECT cc.no_critmod, cc.no_libtaille, c.no_code FROM code AS c LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) WHERE c.code = '{0}' AND c.type = '{1}'", code.Replace("'", "''"), (int)type);
                List<_ControlCrit> ControlList = new List<_ControlCrit>();
                IDbCommand Command = _Operation._SqlConnection.CreateCommand();
                Command.CommandText = sql;
                IDataReader Reader = null;
                try
                {
                    Reader = new DataVega(Command.ExecuteReader());
                    while (Reader.Read())
                    {
                        _ControlCrit Control = new _ControlCrit();
                        Control.No_CritMod = Reader.GetString(0);
                        Control.No_LibTaille = Reader.GetString(1);
                        Control.No_Code = Reader.GetString(2);

                        ControlList.Add(Control);
                    }
                }
                finally { if (Reader != null)Reader.Close(); Reader = null; }
                // `NR.Value` is the `no_code` of an existing row with the same critmod and
                // libtaille, or null when there is none.
                NR.Value = ControlList.Find(c => c.No_CritMod == _No_CritMod && c.No_LibTaille == _No_LibTaille)?.No_Code;
                if (ControlList.Count == 0)
                {
                    _InsertToUpdate(NoCode, code, NoReturns, Version, NumeroDispo);
                }
                else
                {
                    // With exactly one existing row, nothing is written when `no_code`, critmod
                    // and libtaille all already match.
                    if (ControlList.Count == 1)
                    {
                        _ControlCrit Control = ControlList[0];
                        if (Control.No_Code != NoCode || Control.No_CritMod != _No_CritMod || Control.No_LibTaille != _No_LibTaille)
                        {
                            // Same code number with other criteria: the link is updated, and the
                            // INSERT with ON CONFLICT DO NOTHING then covers the case where no
                            // `critcode` row existed for the UPDATE to change.
                            if (Control.No_Code == NoCode)
                            {
                                sql = String.Format("UPDATE critcode SET no_critmod = '{1}', no_libtaille = '{2}', no_dispotaille = {3} WHERE no_code = '{0}'", NoCode, _No_CritMod, _No_LibTaille, NumeroDispo?.ToString() ?? "NULL");
                                Command.CommandText = sql;
                                Command.ExecuteNonQuery();

                                sql = String.Format("INSERT INTO critcode (no_critmod, no_libtaille, no_code, no_dispotaille) VALUES ('{1}', '{2}', '{0}', {3}) ON CONFLICT DO NOTHING", NoCode, _No_CritMod, _No_LibTaille, NumeroDispo?.ToString() ?? "NULL");
                                Command.CommandText = sql;
                                Command.ExecuteNonQuery();
                            }
                            else
                            {
                                // A different code number with other criteria is deleted before
                                // this code is inserted or updated. A different number with the
                                // same criteria leaves the database unchanged, and `NR` reports
                                // the existing number.
                                if (Control.No_CritMod != _No_CritMod || Control.No_LibTaille != _No_LibTaille)
                                {
                                    sql = String.Format("DELETE FROM code WHERE no_code = '{0}'", Control.No_Code);
                                    Command.CommandText = sql;
                                    Command.ExecuteNonQuery();

                                    _InsertToUpdate(NoCode, code, NoReturns, Version, NumeroDispo);
                                }
                            }
                        }
                    }
                    else // Detection de plusieurs no_code differents
                    {
                        // `Cree` stays true only if no existing row already has these criteria;
                        // every row with other criteria is deleted along the way.
                        bool Cree = true;
                        foreach (_ControlCrit Control in ControlList)
                        {
                            if (Control.No_CritMod != _No_CritMod || Control.No_LibTaille != _No_LibTaille)
                            {
                                sql = String.Format("DELETE FROM code WHERE no_code = '{0}'", Control.No_Code);
                                Command.CommandText = sql;
                                Command.ExecuteNonQuery();
                            }
                            else
                                Cree = false;
                        }
                        if (Cree)
                        {
                            _LienCritCode(NumeroDispo);
                            base._WriteSql(Operation, Version, NoReturns);
                        }
                    }
                }
            }
            else
            {
                // Code text is empty here: without a code number a new row is inserted, otherwise
                // the existing row is deleted.
                if (NoCode == "")
                {
                    _LienCritCode(NumeroDispo);
                    // The `AutoCodeBarres` calculation, for EAN and EAN8 types, is added only when
                    // no auto-calculation is present, so a repeated write does not stack them.
                    if(this.AutoCalCuls.Count == 0)
                        this.AutoCalCuls.AddRange(new AutoCalCul[] { new AutoCodeBarres("20<id>______<key>", new TTypeDeCode[] { TTypeDeCode.CodesBarresEAN, TTypeDeCode.CodesBarresEAN8 }) });
                    base._WriteSql(Operation, Version, NoReturns);
                }
                else 
                {
                    sql = String.Format("DELETE FROM code WHERE no_code = '{0}'", NoCode);
                    IDbCommand Command = _Operation._SqlConnection.CreateCommand();
                    Command.CommandText = sql;
                    Command.ExecuteNonQuery();
                }
                
            }

            // Marking the instruction `NoInsert` means `_LienCritCode` queues nothing on any later
            // pass.
            this.TypeInstruction = TypeInstruction.NoInsert;
            NoReturns.Add(NR);
        }

        /// <summary>
        /// Child instructions are queued only for an insert with no children yet, which keeps
        /// repeated calls from duplicating them.
        /// </summary>
        private void _LienCritCode(long? NumeroDispo)
        {
            if (this.TypeInstruction == TypeInstruction.Insert && this._Instructions.Count == 0)
            {
                // The same `MagicField` instance is added to the `dispotaille` insert and to the
                // `critcode` link; a fresh rep magic is used when no number is known.
                MagicField NoDispo = new MagicField("no_dispotaille", NumeroDispo.HasValue ? NumeroDispo.Value.ToString() : "", MagicNumber.CreateRepMagic());
                // A `dispotaille` row is created only when no existing number was found; it is
                // queued ahead of the `critcode` link.
                if (!NumeroDispo.HasValue)
                {
                    Fields fi = new Fields();
                    fi.Add(new Field("no_critmod", _No_CritMod));
                    fi.Add(new Field("no_libtaille", _No_LibTaille));
                    fi.Add(NoDispo);
                    InsInsertMagic InsDispo = new InsInsertMagic("dispotaille", fi);
                    InsDispo.NewIdReplicateur();
                    Instructions.Add(InsDispo);
                }

                Fields fil = new Fields();
                fil.Add(new Field("no_critmod", _No_CritMod));
                fil.Add(new Field("no_libtaille", _No_LibTaille));
                fil.Add(NoDispo);
                fil.Add(new Field("no_code", ""));
                InstInsertLienMagic InsCritCode = new InstInsertLienMagic("critcode", fil, false);
                InsCritCode.NewIdReplicateur();
                Instructions.Add(InsCritCode);
            }
        }

        /// <summary>
        /// With no code number, or one absent from `code` (count 0), this queues the links and
        /// inserts through the base class. Otherwise it only rewrites the code text of that row.
        /// </summary>
        private void _InsertToUpdate(string NoCode, string code, NoReturns NoReturns, double Version, long? NumeroDispo)
        {
            int nbCode = 0;
            if (NoCode != "")
            {
                string sql = String.Format("SELECT count(*) FROM code WHERE no_code = '{0}'", NoCode);
                IDbCommand Command = _Operation._SqlConnection.CreateCommand();
                Command.CommandText = sql;
                nbCode = Convert.ToInt32(Command.ExecuteScalar());
            }

            if (nbCode == 0) // Si pas de code créée on cree
            {
                _LienCritCode(NumeroDispo);
                base._WriteSql(_Operation, Version, NoReturns);
                return;
            }


            string Sql;
            IDbCommand DbCommand;
            Sql = String.Format("UPDATE code SET code = '{1}' WHERE no_code = '{0}'", NoCode, code.Replace("'", "''"));
            DbCommand = _Operation._SqlConnection.CreateCommand();
            DbCommand.CommandText = Sql;
            DbCommand.ExecuteNonQuery();
        }

        [XmlAttribute("idCritmod")]
        public uint idCritmod
        {
            get { return _idCritmod; }
            set { _idCritmod = value; }
        }

        [XmlAttribute("No_CritMod")]
        public string No_CritMod
        {
            get { return _No_CritMod; }
            set { _No_CritMod = value; }
        }

        [XmlAttribute("No_LibTaille")]
        public string No_LibTaille
        {
            get { return _No_LibTaille; }
            set { _No_LibTaille = value; }
        }

        /// <summary>
        /// Holds one row of the duplicate check: critmod, libtaille and code number, all read as
        /// strings.
        /// </summary>
        class _ControlCrit
        {
            public string No_CritMod = "";
            public string No_LibTaille = "";
            public string No_Code = "";
        }
    }
}
