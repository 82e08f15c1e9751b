/*
 * Plain data classes for medical organisations, insurers, experts, economists, directors,
 * parameter groups, diagnoses, medical documents and Id/Text lookup values. Apart from the flag
 * `aktmek` and two computed display strings, they only hold values. `[Key]` marks the primary key
 * for consumers of data annotations.
 */
using System;
using System.ComponentModel.DataAnnotations;


namespace ActsExpertise
{
    public class MO
    {
        public int Code { get; set; }
        public string ShortName { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public long OGRN { get; set; }
        public string GlVrach { get; set; }
        /// <summary>
        /// Set by the `LPUView` constructor to the result of its `aktmek` query for this
        /// organisation and period.
        /// </summary>
        public bool aktmek { get; set; }
    }
    public class SMO
    {
        public int Code { get; set; }
        public string ShortName { get; set; }
        public string Address { get; set; }
        public long OGRN { get; set; }
    }
    public class Expert
    {
        [Key]
        public int ExpertId { get; set; }
        public string FullName { get; set; }
        public string Speciality { get; set; }
        public DateTime EditingDate { get; set; }
        public byte FromTFOMS { get; set; }
        /// <summary>
        /// Builds "FullName (№Id" and then a suffix. If `Speciality` is longer than one character,
        /// it adds " (Speciality))". Otherwise it adds a tag chosen by `FromTFOMS` 1, 2 or 3, or
        /// just ")". For example, "A", 5, "X" gives "A (№5 (X))".
        /// </summary>
        public string ExpertIFS { get { return FullName + " (№" + ExpertId + (Speciality.Length > 1 ? " (" + Speciality + "))" : FromTFOMS == 1 ? "(ТФ ОМС)" : FromTFOMS == 2 ? "(EvtaTia)" : FromTFOMS == 3 ? "(РГС)" : ")"); } }
    }
    public class Economist
    {
        [Key]
        public int ID { get; set; }
        public string FullName { get; set; }
    }
    public class Director
    {
        [Key]
        public int ID { get; set; }
        public string FullName { get; set; }
    }
    public class ParamGroup
    {
        [Key]
        public int ID { get; set; }
        public string FullName { get; set; }
    }
    public class Diags
    {
        [Key]
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Display text joined by a single space, e.g. code "J06" and name "ARI" give "J06 ARI".
        /// </summary>
        public string CodeAndName { get { return this.Code + " " + this.Name; } }
     }
    public class MedDoc
    {
        [Key]
        public int Id { get; set; }
        public string MedDocName { get; set; }
    }
    public class KeyValue
    {
        [Key]
        public int Id { get; set; }
        public string Text { get; set; }
    }
    /// <summary>
    /// `ExpType` and `MType` reuse the Id/Text shape unchanged; `Reason` adds an integer `mask`.
    /// </summary>
    public class ExpType : KeyValue { }
    public class MType : KeyValue { }
    public class Reason : KeyValue
    {
        public int mask { get; set; }
    }
}
