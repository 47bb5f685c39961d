/*
 * A Tree node holds a byte-array name, an untyped Value and a list of child trees, and so forms a
 * recursive hierarchy. A 9-byte name is read as a six-byte OBIS ID, a big-endian COSEM class ID
 * and a class version byte. Shorter names are used for attribute children such as {0, 2}. Read and
 * Write handle a node as a three-element sequence of name, value and child list, recursing through
 * the children. The AddCosemValue overloads must first rebuild the children for a class with
 * PrepareCosemValueTrees and only then locate the {0, 2} value attribute with GetCosemValueTree.
 */
namespace SOLSALIA.Metering.Sml.ComplexTypes {
	using SOLSALIA.Metering.Obis;
	using SOLSALIA.Metering.Sml.Exceptions;
	using SOLSALIA.Metering.Sml.Streams;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// <see cref="ISmlType"/> used to arrange other <see cref="ISmlType"/> in a tree structure, where each node is uniquely identified by an <see cref="ObisId"/>.
	/// </summary>
	[DebuggerDisplay("name: {name.ToHexString()}, Value: {Value}")]
	public class Tree : ISmlType {
		// OBIS code used to identify a tree node
		byte[] name;

		/// <summary>
		/// tree node name in byte representation
		/// </summary>
		public byte[] NameAsBytes { get { return name; } set { name = value; } }

		/// <summary>
		/// tree node name as ObisId instance
		/// </summary>
		public ObisId NameAsObis {
			get {
				// Names shorter than six bytes, such as the two-byte attribute names, give
				// ObisId.Invalid instead of an index error.
				if (name == null || name.Length < 6) {
					return ObisId.Invalid;
				}
				return new ObisId(name[0], name[1], name[2], name[3], name[4], name[5]);
			}
			// Replaces the whole name array, so class ID and version bytes set earlier are kept
			// only if the new array carries them.
			set { NameAsBytes = value.ToArray(); }
		}

		/// <summary>
		/// the tree's <see cref="CosemClassId"/>
		/// </summary>
		public ushort CosemClassId {
			get {
				// Needs the full 9-byte name even though only bytes 6 and 7 are read, so an 8-byte
				// name also gives 0.
				if (name == null || name.Length < 9) {
					return 0;
				}
				// The bytes are swapped because BitConverter uses host order: on a little-endian
				// host, name[6]=0x80 and name[7]=0x02 give {0x02, 0x80}, which reads as 0x8002,
				// AdvancedExtendedRegister.
				return BitConverter.ToUInt16(new byte[2] { name[7], name[6] }, 0);
			}
		}

		/// <summary>
		/// the tree's COSEM class version
		/// </summary>
		public byte CosemClassVersion {
			get {
				if(name == null || name.Length < 9) {
					return 0;
				}
				// Byte 8 follows the six OBIS bytes and the two class ID bytes.
				return name[8];
			}
		}

		/// <summary>
		/// a COSEM typed tree node's value.<br/>
		/// All regular COSEM values are represented by one of the numerous <see cref="ISmlType"/> implementations or their respective natives.
		/// </summary>
		public Object Value { get; set; }

		/// <summary>
		/// the tree node's child nodes
		/// </summary>
		public List<Tree> Childs { get; set; }

		/// <summary>
		/// Name, Value and Childs all stay null; the indexer setter and Add create the child list
		/// when first needed.
		/// </summary>
		public Tree() {
		}

		/// <summary>
		/// initializes a COSEM tree node
		/// </summary>
		/// <param name="name">the node's name</param>
		public Tree(ObisId name) : this() {
			NameAsObis = name;
		}

		/// <summary>
		/// initializes a COSEM entry tree node
		/// </summary>
		/// <param name="name">the node's name (Logical Name)</param>
		/// <param name="classId">the node's class ID</param>
		public Tree(ObisId name, CosemClassId classId, byte classVersion) {
			// Layout: bytes 0 to 5 are the OBIS ID, bytes 6 and 7 the class ID with the high byte
			// first, and byte 8 the version.
			var idArray = new byte[9];
			for(var i = 0; i < 6; i++) {
				// Reads the first six bytes of name.ToArray(), so that array must have at least
				// six entries.
				idArray[i] = name.ToArray()[i];
			}
			idArray[6] = (byte)((ushort)classId >> 8);
			idArray[7] = (byte)((ushort)classId & 0xFF);
			idArray[8] = classVersion;
			NameAsBytes = idArray;
			// Unlike the other constructors, this one starts with an empty child list rather than
			// null.
			Childs = new List<Tree>();
		}

		public Tree(ObisId name, String value) {
			NameAsObis = name;
			if(value != null) {
				// Strings are kept as UTF-8 bytes; a null string leaves Value null.
				this.Value = System.Text.Encoding.UTF8.GetBytes(value);
			}
		}

		public Tree(ObisId name, Byte[] value) {
			NameAsObis = name;
			this.Value = value;
		}

		public Tree(ObisId name, Boolean value) {
			NameAsObis = name;
			this.Value = value;
		}

		public Tree(ObisId name, Int32 value) {
			NameAsObis = name;
			this.Value = value;
		}

		public Tree(ObisId name, Int64 value) {
			NameAsObis = name;
			this.Value = value;
		}

		public Tree(ObisId name, UInt32 value) {
			NameAsObis = name;
			this.Value = value;
		}

		public Tree(ObisId name, UInt16 value) {
			NameAsObis = name;
			this.Value = value;
		}
		public Tree(ObisId name, Byte value) {
			NameAsObis = name;
			this.Value = value;
		}

		public Tree(ObisId name, UInt64 value) {
			NameAsObis = name;
			this.Value = value;
		}

		public Tree(ObisId name, Object value) {
			NameAsObis = name;
			this.Value = value;
		}

		public Tree(ObisId name, ObisId value) {
			NameAsObis = name;
			// Stores the OBIS value as a byte array, not as an ObisId.
			this.Value = value.ToArray();
		}

		public Tree(ObisId name, Time value) {
			NameAsObis = name;
			this.Value = value;
		}

		public Tree this[ObisId id] {
			// Matches children on NameAsObis, so only the first six name bytes count, and any name
			// shorter than six bytes compares as ObisId.Invalid. Returns null when there is no
			// child list or no match.
			get { return Childs?.FirstOrDefault(child => child.NameAsObis == id); }
			set {
				if (Childs == null) {
					Childs = new List<Tree>();
				}
				// The first matching child is replaced in place, keeping its position. The new
				// tree's own name is not checked against id, and when nothing matches the value is
				// appended.
				for(var i = 0; i < Childs.Count; i++) {
					if(Childs[i].NameAsObis == id) {
						Childs[i] = value;
						return;
					}
				}
				Childs.Add(value);
			}
		}

		/// <summary>
		/// Appends without checking for duplicates, unlike the indexer setter.
		/// </summary>
		public void Add(Tree childTree) {
			if (Childs == null) {
				Childs = new List<Tree>();
			}
			this.Childs.Add(childTree);
		}

		public void Read(SmlTypeReader reader) {
			var length = reader.ReadSequenceLength();
			// An empty sequence leaves the node as it is, so a node built with the parameterless
			// constructor keeps its null name, value and children.
			if(length == 0) { return; }
			if(length != 3) {
				throw new UnexpectedSmlType("Invalid sequence length: expected SML_Tree");
			}
			// The field order of name, value and children must match Write.
			this.NameAsBytes = reader.ReadOctetstring(false);
			this.Value = reader.ReadProcParValue();
			// Child nodes are read as Trees themselves, which is how the hierarchy is decoded
			// recursively.
			this.Childs = reader.ReadList<Tree>();
		}

		public void Write(SmlTypeWriter writer) {
			// Always writes three elements, so a node that was read from an empty sequence is
			// written back as a full three-element sequence.
			writer.WriteSequenceLength(3);
			writer.WriteOctetstring(this.NameAsBytes);
			writer.WriteProcParValue(this.Value);
			writer.WriteList(this.Childs);
		}

		public void AddCosemValue(String value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				// The value node is looked up only after the children are rebuilt, because
				// PrepareCosemValueTrees replaces any existing child list.
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				// As in the string constructor, the text is stored as UTF-8 bytes.
				GetCosemValueTree(classId).Value = Encoding.UTF8.GetBytes(value); }

		public void AddCosemValue(Byte[] value, CosemClassId classId, CosemScalerUnit scalerUnit, 
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(Boolean value, CosemClassId classId, CosemScalerUnit scalerUnit, 
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(Int32 value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(Int64 value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(UInt32 value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(UInt16 value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}
		public void AddCosemValue(Byte value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(SByte value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(UInt64 value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(Object value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(ObisId value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				// Unlike the ObisId constructor, this overload keeps the ObisId as it is instead
				// of converting it to bytes.
				GetCosemValueTree(classId).Value = value;
		}

		public void AddCosemValue(Time value, CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
				PrepareCosemValueTrees(classId, scalerUnit, logicalName, status, time);
				GetCosemValueTree(classId).Value = value;
		}

		/// <summary>
		/// The value attribute is {0, 2} for Data, Register and AdvancedExtendedRegister. For
		/// SignedExtendedRegisterTupel this throws even though PrepareCosemValueTrees has just
		/// built its thirteen attributes, so AddCosemValue with that class throws and leaves only
		/// those empty children.
		/// </summary>
		private Tree GetCosemValueTree(CosemClassId classId) {
			switch(classId) {
				case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.Data:
				case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.Register:
				case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.AdvancedExtendedRegister:
				// Compares raw bytes because a two-byte name would match as ObisId.Invalid through
				// NameAsObis.
				return Childs.First(c => c.NameAsBytes.SequenceEqual(new Byte[] { 0, 2 }));
				case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.SignedExtendedRegisterTupel:
				throw new ArgumentException("No value attribute in SignedExtendedRegisterTupel");
				default:
				throw new ArgumentOutOfRangeException("classId");
			}
		}

		/// <summary>
		/// Prepares the top-level tree to hold a specific type of COSEM value by adding the appropriate child nodes.
		/// The COSEM values themselves will be added as children to these child nodes.
		/// </summary>
		private void PrepareCosemValueTrees(CosemClassId classId, CosemScalerUnit scalerUnit,
			ObisId? logicalName, Int32? status, Int32? time) {
			// Discards every earlier child, including children read from a stream.
			Childs = new List<Tree>(); // reset any existing childs
			if(logicalName.HasValue) {
				// The logical name becomes attribute {0, 1} and is stored as an ObisId.
				Childs.Add(new Tree { NameAsBytes = new Byte[] { 0, 1 }, Value = logicalName.Value });
			}
			switch(classId) {
				case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.Data:
				// Data gets only the value attribute, and scalerUnit is ignored.
				Childs.Add(new Tree { NameAsBytes = new Byte[] { 0, 2 }, Value = null });
				break;
				case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.Register:
				Childs.Add(new Tree { NameAsBytes = new Byte[] { 0, 2 }, Value = null });
				Childs.Add(new Tree { NameAsBytes = new Byte[] { 0, 3 }, Value = scalerUnit });
				break;
				case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.SignedExtendedRegisterTupel:
				// Adds attributes {0, 1} to {0, 13}, all with null values. If a logicalName was
				// given, {0, 1} then appears twice.
				for(Byte i = 1; i < 14; i++) {
					Childs.Add(new Tree { NameAsBytes = new Byte[] { 0, i }, Value = null });
				}
				break;
				case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.AdvancedExtendedRegister:
				// The checks run after the reset, so when one throws the node holds at most the
				// logical-name child.
				if(!status.HasValue) {
					throw new ArgumentException("Status is required for AdvancedExtendedRegister");
				}
				if(!time.HasValue) {
					throw new ArgumentException("Time is required for AdvancedExtendedRegister");
				}
				Childs.Add(new Tree { NameAsBytes = new Byte[] { 0, 2 }, Value = null });
				Childs.Add(new Tree { NameAsBytes = new Byte[] { 0, 3 }, Value = scalerUnit });
				Childs.Add(new Tree { NameAsBytes = new Byte[] { 0, 4 }, Value = status.Value });
				Childs.Add(new Tree { NameAsBytes = new Byte[] { 0, 5 }, Value = time.Value });
				break;
				// Any other class, for example ExtendedRegister or ProfileGeneric, throws after
				// the children have already been reset.
				default:
				throw new ArgumentOutOfRangeException("classId");
			}
		}
	}
}
