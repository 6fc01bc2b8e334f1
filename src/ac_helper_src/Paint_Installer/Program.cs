/*
 * Merges aircraft livery entries from an install file into an aircraft configuration file,
 * rewriting that file in place. Main first copies the configuration to a side file ending in .new.
 * It pulls every [fltsim.N] section out into FltSimEntry objects keyed by title and leaves a
 * single [fltsim.0] marker where the first such section was. It then reads the install file the
 * same way, and its entries replace existing ones with the same title. Finally it copies the side
 * file back over the original, expands the marker through WriteOut into all collected entries
 * renumbered from 0, and deletes the side file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Paint_Installer
{
    class Program
    {
        /// <summary>
        /// Takes the configuration path, then the install file path. With any other argument count
        /// it prints usage and exits. If either file is missing, nothing is read or written and no
        /// message is printed.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Incorrect number of arguments.");
                Console.WriteLine("Usage: \"paint installer.exe\" <aircraft.cfg> <install.txt>");
                return;
            }

            // Entries are keyed by title. A later entry with the same title, from either file,
            // replaces the earlier one whole, so no fields are merged. For example, configuration
            // titles A and B plus an install entry titled B with only title and texture gives two
            // entries, and B keeps just those two values with blanks elsewhere.
            Dictionary<string, FltSimEntry> entries = new Dictionary<string, FltSimEntry>();
            // Holds the section being parsed. It is stored only when the next fltsim header or the
            // end of input is reached, and only if it got a title.
            FltSimEntry currentEntry = new FltSimEntry();

            // First, parse original file and all changes.

            string aircraftCfg = args[0];

            // Now create the new aircraft.cfg
            if (File.Exists(aircraftCfg) && File.Exists(args[1]))
            {
                StreamReader reader = new StreamReader(aircraftCfg);
                StreamReader installReader = new StreamReader(args[1]);
                // Intermediate copy; StreamWriter replaces any existing file of this name.
                StreamWriter writer = new StreamWriter(aircraftCfg + ".new");

                // fltsim is true while inside a [fltsim.*] section. fltsim0Pending makes the
                // marker get written only once, at the first such section. If the original has no
                // fltsim section, the marker is never written and the final pass has no place to
                // emit the collected entries.
                bool fltsim = false;
                bool fltsim0Pending = true;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Every line is trimmed before being tested or written, so indentation and
                    // trailing spaces are lost in the output.
                    line = line.Trim();
                    // Only a leading '[' marks a section header; an empty line fails this test and
                    // falls through.
                    if (String.Compare(line, 0, "[", 0, 1) == 0)
                    {
                        // It's a section!
                        if (String.Compare(line, 1, "fltsim.", 0, 7, true) == 0)
                        {
                            // It's a new fltsim entry!
                            if (fltsim0Pending)
                            {
                                writer.WriteLine("[fltsim.0]");
                                fltsim0Pending = false;
                            }
                            // We don't write the fltsim entries back out; instead we add them to the list.
                            fltsim = true;

                            // The header closes the previous entry, so that entry is filed here
                            // before a fresh one starts.
                            if (!currentEntry.Empty)
                            {
                                if (entries.ContainsKey(currentEntry.Title))
                                {
                                    entries[currentEntry.Title] = currentEntry;
                                }
                                else
                                {
                                    entries.Add(currentEntry.Title, currentEntry);
                                }
                            }
                            currentEntry = new FltSimEntry();
                        }
                        else
                        {
                            // It's a new general section!  Write it out.
                            fltsim = false;
                            writer.WriteLine(line);
                        }
                    }
                    else if (fltsim)
                    {
                        // Parse entries for this section.  If it's not an assignment, write it out.
                        if (!String.IsNullOrEmpty(line) && !currentEntry.ParseLine(line))
                        {
                            // Lines without '=' are kept at their position. The marker was written
                            // before them, so in the final file they come after all expanded
                            // entries rather than with their own section.
                            writer.WriteLine(line);
                        }
                    }
                    else
                    {
                        // A generic line.  Write it out.
                        writer.WriteLine(line);
                    }
                }

                // Didn't hit a new fltsim, so we need to add this entry in.
                if (!currentEntry.Empty)
                {
                    // Files the entry of a fltsim section that ran to the end of the file.
                    if (entries.ContainsKey(currentEntry.Title))
                    {
                        entries[currentEntry.Title] = currentEntry;
                    }
                    else
                    {
                        entries.Add(currentEntry.Title, currentEntry);
                    }
                }

                currentEntry = new FltSimEntry();

                // Next up, do the install.txt
                fltsim = true;
                while ((line = installReader.ReadLine()) != null)
                {
                    line = line.Trim();
                    // Here only headers starting with [fltsim. count. Any other line goes to
                    // ParseLine, including other headers and lines before the first fltsim header.
                    // Its false return for non-assignments is ignored, so those lines are dropped.
                    if (String.Compare(line, 0, "[fltsim.", 0, 8, true) == 0)
                    {
                        // New fltsim entry!
                        if (!currentEntry.Empty)
                        {
                            if (entries.ContainsKey(currentEntry.Title))
                            {
                                entries[currentEntry.Title] = currentEntry;
                            }
                            else
                            {
                                entries.Add(currentEntry.Title, currentEntry);
                            }
                        }
                        currentEntry = new FltSimEntry();
                    }
                    else
                    {
                        // Parse the line and add it to the entry.
                        currentEntry.ParseLine(line);
                    }
                }

                // Add in the last entry, since it won't otherwise get added.
                if (!currentEntry.Empty)
                {
                    // Files the install file's last entry, which has no following header to
                    // trigger it.
                    if (entries.ContainsKey(currentEntry.Title))
                    {
                        entries[currentEntry.Title] = currentEntry;
                    }
                    else
                    {
                        entries.Add(currentEntry.Title, currentEntry);
                    }
                }

                currentEntry = new FltSimEntry();

                // Close all the existing files so we can reopen them in another form.

                reader.Close();
                installReader.Close();
                // Closing the writer flushes the side file so it can be read back in full below.
                writer.Close();

                StreamReader newReader = new StreamReader(aircraftCfg + ".new");
                // Opening this writer truncates the original file, which is then rebuilt from the
                // side file.
                StreamWriter newWriter = new StreamWriter(aircraftCfg);

                int counter = 0;
                while ((line = newReader.ReadLine()) != null)
                {
                    // The marker line is replaced by every stored entry; all other lines are
                    // copied unchanged.
                    if (line.IndexOf("[fltsim.0]") != -1)
                    {
                        foreach (KeyValuePair<string, FltSimEntry> entry in entries)
                        {
                            // counter gives consecutive section numbers starting at 0, in the
                            // dictionary's enumeration order. Every stored entry has a title, so
                            // WriteOut never skips one and no number is left unused.
                            entry.Value.WriteOut(newWriter, counter);
                            counter++;
                        }
                    }
                    else
                    {
                        newWriter.WriteLine(line);
                    }
                }

                newReader.Close();
                newWriter.Close();
                // The side file is removed only after the original has been fully rewritten.
                File.Delete(aircraftCfg + ".new");
            }
        }
    }

    /// <summary>
    /// Holds one livery section, with recognised keys in named fields and any other assignment line
    /// kept verbatim in Other_settings.
    /// </summary>
    class FltSimEntry
    {
        public string Title;
        public string Sim;
        public string Model;
        public string Panel;
        public string Sound;
        public string Texture;
        public string Kb_checklists;
        public string Kb_reference;
        public string Atc_id;
        public string Atc_airline;
        public string Atc_flight_number;
        public string Ui_manufacturer;
        public string Ui_type;
        public string Ui_variation;
        public string Ui_typerole;
        public string Ui_createdby;
        public string Description;
        public string Visual_damage;
        public string Atc_heavy;
        public string Atc_parking_codes;
        public string Atc_id_color;
        public string Prop_anim_ratio;
        public string Atc_model;
        public List<string> Other_settings;
        /// <summary>
        /// Stays true until a title line is parsed; other keys alone never clear it.
        /// </summary>
        public bool Empty;

        /// <summary>
        /// All fields start blank, so WriteOut writes a bare "key=" line for each key the section
        /// never set.
        /// </summary>
        public FltSimEntry()
        {
            Title = "";
            Sim = "";
            Model = "";
            Panel = "";
            Sound = "";
            Texture = "";
            Kb_checklists = "";
            Kb_reference = "";
            Atc_id = "";
            Atc_airline = "";
            Atc_flight_number = "";
            Ui_manufacturer = "";
            Ui_type = "";
            Ui_variation = "";
            Ui_typerole = "";
            Ui_createdby = "";
            Description = "";
            Visual_damage = "";
            Atc_heavy = "";
            Atc_parking_codes = "";
            Atc_id_color = "";
            Prop_anim_ratio = "";
            Atc_model = "";
            Other_settings = new List<string>();
            Empty = true;
        }

        // returns false if line is not an assignment
        public bool ParseLine(string line)
        {
            if (line.IndexOf('=') == -1)
            {
                // Not an assignment.  Skip it.
                return false;
            }

            // Splits at the first '=' only, so a value may itself contain '='. Key and value are
            // then trimmed and the key is matched ignoring case. For example, "Texture = red=1"
            // splits into "Texture " and " red=1", which sets Texture to "red=1".
            string[] vars = line.Split(new char[] {'='}, 2);
            vars[0] = vars[0].Trim();
            vars[1] = vars[1].Trim();
            if (String.Compare(vars[0], "title", true) == 0)
            {
                // A repeated key overwrites the earlier value. Only a title makes the entry count
                // as non-empty.
                Title = vars[1];
                Empty = false;
            }
            else if (String.Compare(vars[0], "Sim", true) == 0)
            {
                Sim = vars[1];
            }
            else if (String.Compare(vars[0], "Model", true) == 0)
            {
                Model = vars[1];
            }
            else if (String.Compare(vars[0], "Panel", true) == 0)
            {
                Panel = vars[1];
            }
            else if (String.Compare(vars[0], "Sound", true) == 0)
            {
                Sound = vars[1];
            }
            else if (String.Compare(vars[0], "Texture", true) == 0)
            {
                Texture = vars[1];
            }
            else if (String.Compare(vars[0], "Kb_checklists", true) == 0)
            {
                Kb_checklists = vars[1];
            }
            else if (String.Compare(vars[0], "Kb_reference", true) == 0)
            {
                Kb_reference = vars[1];
            }
            else if (String.Compare(vars[0], "Atc_id", true) == 0)
            {
                Atc_id = vars[1];
            }
            else if (String.Compare(vars[0], "Atc_airline", true) == 0)
            {
                Atc_airline = vars[1];
            }
            else if (String.Compare(vars[0], "Atc_flight_number", true) == 0)
            {
                Atc_flight_number = vars[1];
            }
            else if (String.Compare(vars[0], "Ui_manufacturer", true) == 0)
            {
                Ui_manufacturer = vars[1];
            }
            else if (String.Compare(vars[0], "Ui_type", true) == 0)
            {
                Ui_type = vars[1];
            }
            else if (String.Compare(vars[0], "Ui_variation", true) == 0)
            {
                Ui_variation = vars[1];
            }
            else if (String.Compare(vars[0], "Ui_typerole", true) == 0)
            {
                Ui_typerole = vars[1];
            }
            else if (String.Compare(vars[0], "Ui_createdby", true) == 0)
            {
                Ui_createdby = vars[1];
            }
            else if (String.Compare(vars[0], "Description", true) == 0)
            {
                Description = vars[1];
            }
            else if (String.Compare(vars[0], "Visual_damage", true) == 0)
            {
                Visual_damage = vars[1];
            }
            else if (String.Compare(vars[0], "Atc_heavy", true) == 0)
            {
                Atc_heavy = vars[1];
            }
            else if (String.Compare(vars[0], "Atc_parking_codes", true) == 0)
            {
                Atc_parking_codes = vars[1];
            }
            else if (String.Compare(vars[0], "Atc_id_color", true) == 0)
            {
                Atc_id_color = vars[1];
            }
            else if (String.Compare(vars[0], "Prop_anim_ratio", true) == 0)
            {
                Prop_anim_ratio = vars[1];
            }
            else if (String.Compare(vars[0], "Atc_model", true) == 0)
            {
                Atc_model = vars[1];
            }
            else
            {
                // A setting not in the list above; keep it as written.
                Other_settings.Add(line);
            }

            // Any assignment returns true, whether its key is recognised or not.
            return true;
        }

        /// <summary>
        /// Writes the header with the caller's number, then every recognised key in a fixed
        /// lowercase order even when blank. It then writes the unrecognised lines in the order they
        /// were read, then a blank separator line. Nothing is written for an entry without a title.
        /// </summary>
        public void WriteOut(StreamWriter writer, int number)
        {
            if (!Empty)
            {
                writer.WriteLine(String.Format("[fltsim.{0}]", number));
                writer.WriteLine("title=" + Title);
                writer.WriteLine("sim=" + Sim);
                writer.WriteLine("model=" + Model);
                writer.WriteLine("panel=" + Panel);
                writer.WriteLine("sound=" + Sound);
                writer.WriteLine("texture=" + Texture);
                writer.WriteLine("kb_checklists=" + Kb_checklists);
                writer.WriteLine("kb_reference=" + Kb_reference);
                writer.WriteLine("atc_id=" + Atc_id);
                writer.WriteLine("atc_airline=" + Atc_airline);
                writer.WriteLine("atc_flight_number=" + Atc_flight_number);
                writer.WriteLine("ui_manufacturer=" + Ui_manufacturer);
                writer.WriteLine("ui_type=" + Ui_type);
                writer.WriteLine("ui_variation=" + Ui_variation);
                writer.WriteLine("ui_typerole=" + Ui_typerole);
                writer.WriteLine("ui_createdby=" + Ui_createdby);
                writer.WriteLine("description=" + Description);
                writer.WriteLine("visual_damage=" + Visual_damage);
                writer.WriteLine("atc_heavy=" + Atc_heavy);
                writer.WriteLine("atc_parking_codes=" + Atc_parking_codes);
                writer.WriteLine("atc_id_color=" + Atc_id_color);
                writer.WriteLine("prop_anim_ratio=" + Prop_anim_ratio);
                writer.WriteLine("atc_model=" + Atc_model);
                foreach (string setting in Other_settings)
                {
                    writer.WriteLine(setting);
                }
                writer.WriteLine("");
            }
        }
    }
}
