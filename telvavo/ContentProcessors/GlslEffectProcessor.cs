/*
 * Packs a GLSL effect source into the MGFX byte stream that MonoGame's Effect reads back. Process
 * splits the source into vertex and fragment text, collects every sampler name once, and writes
 * the header, both shaders, one texture parameter per sampler, then a single technique with a
 * single pass. _WriteShader writes each shader stage, and every field goes in the order the reader
 * expects, so adding or moving a Write shifts all the data after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace ContentProcessors
{
    /// <summary>
    /// Packs a GLSL effect (vertex shader, a line "#fragment", fragment shader) as the MGFX binary that
    /// MonoGame DesktopGL's Effect reads, since HLSL cannot be compiled here. One technique named after the
    /// file with one pass; each "uniform sampler2D X" becomes a texture parameter X; vertex attributes are
    /// named after their semantic (POSITION0, COLOR1, TEXCOORD0...).
    /// </summary>
    [ContentProcessor(DisplayName = "GLSL Effect")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        /// <summary>
        /// The position of a semantic in this array is the usage byte written for an attribute, so
        /// reordering it changes the meaning of attributes that are already packed.
        /// </summary>
        static readonly string[] _usages = { "POSITION", "COLOR", "TEXCOORD", "NORMAL" };

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            // Split at a line holding only "#fragment". If that line is missing, parts has one
            // element and reading parts[1] throws.
            string[] parts = Regex.Split(input.EffectCode, @"^#fragment\s*$", RegexOptions.Multiline);
            // The distinct names keep the order of their first appearance in the whole effect. A
            // name's index here is its parameter number and its slot in both shaders.
            string[] samplers = Regex.Matches(input.EffectCode, @"uniform\s+sampler2D\s+(\w+)\s*;").Select(m => m.Groups[1].Value).Distinct().ToArray();
            byte[] vs = Encoding.ASCII.GetBytes(parts[0]), ps = Encoding.ASCII.GetBytes(parts[1]);

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Write((byte)10);
            w.Write((byte)0);
            // The first four bytes of a SHA-256 of the source, so an unchanged source always gives
            // the same value.
            w.Write(BitConverter.ToInt32(SHA256.HashData(Encoding.ASCII.GetBytes(input.EffectCode)), 0));
            w.Write(0); // constant buffers
            w.Write(2); // shaders
            _WriteShader(w, true, vs, samplers);
            _WriteShader(w, false, ps, samplers);
            w.Write(samplers.Length);
            // One texture parameter per sampler, written in the same order as the samplers array,
            // which the parameter byte in _WriteShader indexes.
            foreach (string s in samplers)
            {
                w.Write((byte)3); // object
                w.Write((byte)7); // texture2D
                w.Write(s);
                w.Write("");
                w.Write(0); // annotations
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write(0); // elements
                w.Write(0); // struct members
            }
            w.Write(1); // technique
            w.Write(Path.GetFileNameWithoutExtension(input.Identity.SourceFilename));
            w.Write(0);
            w.Write(1); // pass
            w.Write("P0");
            w.Write(0);
            w.Write(0);
            w.Write(1);
            w.Write(false);
            w.Write(false);
            w.Write(false);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            return new CompiledEffectContent(ms.ToArray());
        }

        static void _WriteShader(BinaryWriter w, bool vertex, byte[] glsl, string[] samplers)
        {
            w.Write(vertex);
            w.Write(glsl.Length);
            w.Write(glsl);
            string code = Encoding.ASCII.GetString(glsl);
            // Only the samplers declared in this stage are listed, but each keeps its index from
            // the whole-effect list. A texture shared by both stages therefore gets the same slot
            // in each.
            string[] used = samplers.Where(s => Regex.IsMatch(code, @"sampler2D\s+" + s + @"\b")).ToArray();
            w.Write((byte)used.Length);
            foreach (string s in used)
            {
                int i = Array.IndexOf(samplers, s);
                w.Write((byte)0); // 2D
                w.Write((byte)i); // texture slot
                w.Write((byte)i); // sampler slot
                w.Write(false);
                w.Write(s);
                w.Write((byte)i); // parameter
            }
            w.Write((byte)0); // constant buffers
            // Matches declarations such as "attribute vec2 TEXCOORD1;". That one gives the name
            // TEXCOORD1, usage 2 (its place in _usages) and usage index 1. Attributes named any
            // other way are skipped.
            MatchCollection attributes = Regex.Matches(code, @"attribute\s+\w+\s+(" + string.Join("|", _usages) + @")(\d+)\s*;");
            w.Write((byte)attributes.Count);
            for (int i = 0; i < attributes.Count; i++)
            {
                w.Write(attributes[i].Groups[1].Value + attributes[i].Groups[2].Value);
                w.Write((byte)Array.IndexOf(_usages, attributes[i].Groups[1].Value));
                w.Write(byte.Parse(attributes[i].Groups[2].Value));
                // The attribute's location is its order of declaration in this stage.
                w.Write((short)i);
            }
        }
    }
}
