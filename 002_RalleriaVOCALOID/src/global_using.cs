global using Ralleria.VOCALOID.WaveEditor.Internal;
