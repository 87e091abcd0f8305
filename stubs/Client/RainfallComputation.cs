// Stand-in for the host platform: the rainfall computation (context, conditions, results) and the service that computes rain per area from the rainfall inputs' series.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Rainfall.Execution
{
    /// <summary>Conditions of the run's inputs, by input name.</summary>
    public class RainfallConditions : Dictionary<string, RainfallCondition>
    {
    }

    public class RainfallComputationContext
    {
        public RainfallComputationContext(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public CancellationToken CancellationToken { get; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public RainArea[] RainAreas { get; set; } = [];

        public RainfallInput[] RainInputs { get; set; } = [];

        public RainfallConditions RainConditions { get; set; } = new();

        public TimeSpan MaxForecast { get; set; }

        public bool ComputeForecast { get; set; }

        public bool ComputeNetRain { get; set; }

        public TaskProgress Progress { get; set; }

        public TimeSpan StepResult { get; set; }

        public TimeSpan ComputationStep { get; set; }

        public string ExportFolder { get; set; } = "";
    }

    /// <summary>One sample of one area.</summary>
    public class AreaSample
    {
        public AreaSample(Guid id, DataSample<double> sample)
        {
            Id = id;
            Sample = sample;
        }

        public Guid Id { get; }

        public DataSample<double> Sample { get; }
    }

    /// <summary>One computed quantity ("Raw Rain", "NetRain" or an input name) with its samples per area id.</summary>
    public class RainfallComputationItems
    {
        private readonly IReadOnlyDictionary<Guid, DataSample<double>[]> samplesByArea;

        public RainfallComputationItems(string name, IReadOnlyDictionary<Guid, DataSample<double>[]> samplesByArea)
        {
            Name = name;
            this.samplesByArea = samplesByArea;
        }

        public string Name { get; }

        /// <summary>The area's samples in time order; empty when the area has none.</summary>
        public DataSample<double>[] GetSamples(Guid areaId) => samplesByArea.GetValueOrDefault(areaId) ?? [];

        /// <summary>Every time at which one of the areas has a sample, in order.</summary>
        public IEnumerable<DateTime> GetTimes(IEnumerable<RainArea> areas)
        {
            return areas.SelectMany(area => GetSamples(area.Id)).Select(sample => sample.Time).Distinct().Order().ToList();
        }

        /// <summary>The sample at <paramref name="time"/> of each area that has one.</summary>
        public IEnumerable<AreaSample> GetSamples(DateTime time, IEnumerable<RainArea> areas)
        {
            return areas
                .SelectMany(area => GetSamples(area.Id).Where(sample => sample.Time == time).Select(sample => new AreaSample(area.Id, sample)))
                .ToList();
        }
    }

    public interface IRainfallComputationService
    {
        RainfallComputationItems[] ComputeRainfall(RainfallComputationContext context);
    }

    /// <summary>
    /// Computes rain on the grid StartTime, StartTime + ComputationStep, ... up to EndTime (observed values only).
    /// - An input's value at step time t is the mean of its series' valid, non-missing samples in (t - step, t];
    ///   a step without such samples has no value.
    /// - An area's raw rain at t is the mean of the values of the inputs that have one at t (no sample when none has).
    /// - An area's net rain is its raw rain times the RunoffCoefficient of its NetRainSetting; areas without a
    ///   NetRainSetting get no net rain.
    /// Returns "Raw Rain", "NetRain" (when ComputeNetRain) and one item per input name (first input of a name wins),
    /// each giving every area the input's values.
    /// </summary>
    public class RainfallComputationService : IRainfallComputationService
    {
        public const string RawRainName = "Raw Rain";
        public const string NetRainName = "NetRain";

        public RainfallComputationItems[] ComputeRainfall(RainfallComputationContext context)
        {
            TimeSpan step = context.ComputationStep;
            if (step <= TimeSpan.Zero)
                throw new ArgumentException("The computation step must be positive.", nameof(context));

            var stepTimes = new List<DateTime>();
            for (DateTime time = context.StartTime; time <= context.EndTime; time += step)
                stepTimes.Add(time);

            var inputValues = new Dictionary<string, SortedDictionary<DateTime, double>>();
            foreach (RainfallInput input in context.RainInputs.DistinctBy(input => input.Name))
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                inputValues[input.Name] = ReadStepValues(input, context.StartTime - step, context.EndTime, stepTimes, step);
            }

            var rawRain = new Dictionary<Guid, DataSample<double>[]>();
            var netRain = new Dictionary<Guid, DataSample<double>[]>();
            foreach (RainArea area in context.RainAreas)
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                var areaRain = stepTimes
                    .Select(time => (time, values: inputValues.Values.Where(v => v.ContainsKey(time)).Select(v => v[time]).ToList()))
                    .Where(step => step.values.Count > 0)
                    .Select(step => (step.time, value: step.values.Average()))
                    .ToList();
                rawRain[area.Id] = areaRain.Select(s => DataSampleHelper.CreateRaw(s.time, s.value)).ToArray();

                NetRainSetting? netRainSetting = area.GetAttachedProperty<NetRainSetting>();
                if (context.ComputeNetRain && netRainSetting is not null)
                    netRain[area.Id] = areaRain.Select(s => DataSampleHelper.CreateRaw(s.time, s.value * netRainSetting.RunoffCoefficient)).ToArray();
            }

            var results = new List<RainfallComputationItems> { new(RawRainName, rawRain) };
            if (context.ComputeNetRain)
                results.Add(new RainfallComputationItems(NetRainName, netRain));
            foreach (var (inputName, values) in inputValues)
            {
                DataSample<double>[] samples = values.Select(v => DataSampleHelper.CreateRaw(v.Key, v.Value)).ToArray();
                results.Add(new RainfallComputationItems(inputName, context.RainAreas.ToDictionary(area => area.Id, _ => samples)));
            }

            return results.ToArray();
        }

        private static SortedDictionary<DateTime, double> ReadStepValues(RainfallInput input, DateTime from, DateTime to, List<DateTime> stepTimes, TimeSpan step)
        {
            var values = new SortedDictionary<DateTime, double>();
            if (input.TimeSeries is null)
                return values;

            DataSample<double>[] samples = input.TimeSeries.GetDataSamplesAsync(from, to).GetAwaiter().GetResult()
                .Where(sample => DataSampleHelper.IsValidAndNotMissing(sample))
                .ToArray();
            foreach (DateTime time in stepTimes)
            {
                double[] inStep = samples.Where(sample => sample.Time > time - step && sample.Time <= time).Select(sample => sample.Value).ToArray();
                if (inStep.Length > 0)
                    values[time] = inStep.Average();
            }

            return values;
        }
    }
}
