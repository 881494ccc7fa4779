/*
 * Computes the edits that turn a sequence's tempo track into a given list of standard tempo
 * events. Both sides are converted to TempoEvent, with positions in ticks at 480 per quarter note
 * and tempo as bpm × 100. They are then merged by tick position into Update, Insert and Remove
 * steps.
 */
using Ralleria.VOCALOID.VSM;
using System;
using System.Linq;
using System.Collections.Generic;


namespace Ralleria.VOCALOID.VST
{
    public class TempoEventTool
    {
        public enum Operation
        {
            Update, Insert, Remove
        }

        public struct TempoEvent
        {
            public VSMRelTick PosTick;
            public int Value; // value = [bpm] × 100
            public TempoEvent(VSMRelTick posTick, int value)
            {
                this.PosTick = posTick;
                this.Value = value;
            }

            /// <summary>
            /// Rounds to the nearest tick and the nearest hundredth of a bpm, so quarter position
            /// 2.5 at 120.5 bpm becomes tick 1200 and value 12050.
            /// </summary>
            public TempoEvent(VocVstiStandardTempoEvent standardTempoEvent)
            {
                double qtick = Math.Round(standardTempoEvent.QuarterPosition * 480);
                double bpm = Math.Round(standardTempoEvent.Bpm * 100);
                this.PosTick = new VSMRelTick((int)qtick);
                this.Value = (int)bpm;
            }
        }

        /// <summary>
        /// One step of the difference. For Remove it holds the sequence's existing event; for
        /// Update and Insert it holds the standard event to write.
        /// </summary>
        public struct Element
        {
            public Operation Operation;
            public TempoEvent TempoEvent;

            public Element(Operation operation, TempoEvent tempoEvent)
            {
                this.Operation = operation;
                this.TempoEvent = tempoEvent;
            }
        }

        /// <summary>
        /// Walks both lists in step, which assumes each is sorted by ascending tick. Equal ticks
        /// give an Update only when the values differ. Otherwise the smaller tick alone is removed
        /// if it is on the sequence side or inserted if it is on the standard side, and whatever
        /// remains after one list ends is drained. Example: sequence [0:12000, 1920:14000] against
        /// standard [0:12000, 960:13000] gives Insert 960, then Remove 1920.
        /// </summary>
        public static List<Element> CalculateDifference(WIVSMSequence vsmSequence, List<VocVstiStandardTempoEvent> tempoEvents)
        {
            var vocaTempos = new Func<List<TempoEvent>>(() =>
            {
                var list = new List<TempoEvent>();
                // Null tempo entries are skipped, so positions in this list need not match indices
                // in the sequence.
                for (ulong i = 0; i < vsmSequence.NumTempos; i++)
                {
                    var tempo = vsmSequence.GetTempo(i);
                    if (tempo == null)
                    {
                        continue;
                    }
                    list.Add(new TempoEvent(tempo.RelPosTick, tempo.Value));
                }
                return list;
            }).Invoke();
            var standardTempos = tempoEvents.Select(standardTempoEvent => new TempoEvent(standardTempoEvent)).ToList();
            var list = new List<Element>();
            var vocaIndex = 0;
            var standardIndex = 0;
            while (true)
            {
                if(vocaIndex < vocaTempos.Count && standardIndex < standardTempos.Count)
                {
                    if (vocaTempos[vocaIndex].PosTick == standardTempos[standardIndex].PosTick)
                    {
                        if(vocaTempos[vocaIndex].Value != standardTempos[standardIndex].Value)
                        {
                            list.Add(new Element(Operation.Update, standardTempos[standardIndex]));
                        }
                        vocaIndex++;
                        standardIndex++;
                    }
                    else if(vocaTempos[vocaIndex].PosTick < standardTempos[standardIndex].PosTick)
                    {
                        list.Add(new Element(Operation.Remove, vocaTempos[vocaIndex]));
                        vocaIndex++;
                    }
                    else
                    {
                        list.Add(new Element(Operation.Insert, standardTempos[standardIndex]));
                        standardIndex++;
                    }
                }
                else if(vocaIndex < vocaTempos.Count)
                {
                    list.Add(new Element(Operation.Remove, vocaTempos[vocaIndex]));
                    vocaIndex++;
                }
                else if (standardIndex < standardTempos.Count)
                {
                    list.Add(new Element(Operation.Insert, standardTempos[standardIndex]));
                    standardIndex++;
                }
                else
                {
                    break;
                }

            }
            return list;
        }
    }
}
