/*
 * Produces simulated tractor traffic. Each Simulate call advances a tractor along a back-and-forth
 * pattern and returns a map coordinate message with a fresh row of spray coordinates. The tractor
 * drives straight along Y until it reaches ±300000 mm. It then follows a half circle of radius
 * 30000 mm that shifts it 60000 mm in +X, and drives back the other way. The turning flag, pivot
 * and distance persist between calls, so each call continues the previous motion.
 */
namespace Solriren.Domain.Mapping.Simulator
{
    using Solriren.Domain.Mapping.Messages;
    using Solriren.Shared.Attributes;
    using Solriren.Shared.Extensions;
    using Solriren.Shared.Models;
    using System;
    using System.Collections.Generic;

    [UnitTestCoverageExclude("Deferred")]
    public class MappingSimulator
    {
        private const double TurnMph = 5.0;
        private const int Boomsize = 60000; // mm
        private const int Fieldwidth = 740000; // mm
        private const int Fieldheight = 600000; // mm
        private const int MinimumResolution = 500; // mm

        private TractorLocation tractor;
        private bool turning;
        private double turnPivotX;
        private double turnPivotY;
        private double turnDistance;
        private bool turnClockwise;
        private int direction = 1;

        public MappingSimulator()
        {
            this.tractor = new TractorLocation()
            {
                X = 0,
                Y = 0,
                Heading = 0.0
            };

            this.Mph = 10.0;
        }

        public double Mph { get; set; }

        /// <summary>
        /// Converts miles per hour to millimetres per second (1 mph = 447.04 mm/s), so the default
        /// 10 mph gives 4470.4 mm/s.
        /// </summary>
        private double Speed => this.Mph * 447.040;

        private double TurnSpeed => TurnMph * 447.040;

        public MapCoordinateMessage Simulate(int delay)
        {
            this.MoveTractor(delay);

            // The message holds the simulator's own TractorLocation instance, so a later Simulate
            // call also changes the Location seen through earlier messages.
            return new MapCoordinateMessage(
                this.tractor,
                this.GetCoordinates(),
                new List<Position>(),
                new List<Position>());
        }

        private void MoveTractor(int delay)
        {
            double seconds = (1.0 * delay) / 1000.0;
            // Example: 10 mph with a delay of 100 gives 4470.4 × 0.1 = 447.04 mm, and the int cast
            // below moves Y by 447. A delay of 0 leaves the tractor in place.
            double distance = this.Speed * seconds;

            if (this.turning)
            {
                distance = this.TurnSpeed * seconds;
                this.turnDistance += distance;

                // 94247.78 is the length of a 30 m radius half circle (pi times 30000), so theta
                // moves from 0 to pi over the turn.
                var theta = this.turnDistance / 94247.7796076938 * Math.PI;
                // phi runs down from pi as the turn proceeds. At the start, cos(phi) = -1 puts X
                // at pivotX - 30000, which is the tractor's own X, and puts Y at the pivot. After
                // a half circle, X ends 60000 mm further along.
                var phi = Math.PI - (this.turnDistance / 30000.0);

                this.tractor.X = (int)(this.turnPivotX + 30000.0 * Math.Cos(phi));
                this.tractor.Y = (int)(this.turnPivotY + 30000.0 * Math.Sin(phi) * this.direction);
                this.tractor.Heading = this.turnClockwise ? Math.PI - theta : theta;

                // The turn ends only once Y is strictly inside the ±300000 band again, which
                // happens after the arc has crossed back past the pivot. The direction then flips,
                // and the heading snaps to 0 or pi.
                if (this.tractor.Y < 300000 && this.tractor.Y > -300000)
                {
                    this.turning = false;
                    this.direction *= -1;
                    this.tractor.Heading = this.direction == 1 ? 0 : Math.PI;
                }
            }
            else
            {
                this.tractor.Y += (int)(distance * this.direction);

                // Reaching or passing the band edge starts a turn. The pivot sits 30000 mm in +X
                // at the current Y, and the turn runs clockwise when travelling in the -1
                // direction.
                if (this.tractor.Y >= 300000 || this.tractor.Y <= -300000)
                {
                    this.turning = true;
                    this.turnPivotX = this.tractor.X + 30000.0;
                    this.turnPivotY = this.tractor.Y;
                    this.turnDistance = 0.0;
                    this.turnClockwise = this.direction != 1;
                }
            }
        }

        private IEnumerable<SprayCoordinate> GetCoordinates()
        {
            var random = new Random();
            var coordinates = new List<SprayCoordinate>();
            var start = -30000;
            start++;
            // Offsets run from -29999 in 500 mm steps up to 29501, giving 120 points. They lie on
            // a 60000 mm line through the tractor at angle pi minus the heading; for heading 0
            // that line runs along X, across the direction of travel.
            var end = 30000;
            var theta = Math.PI - this.tractor.Heading;

            for (var y = start; y <= end; y += MinimumResolution)
            {
                var x = ((int)(this.tractor.X + (y * Math.Cos(theta)))).SnapToGrid(MinimumResolution);
                var z = ((int)(this.tractor.Y + (y * Math.Sin(theta)))).SnapToGrid(MinimumResolution);
                // Value falls in (0.75, 1.0] because NextDouble returns [0, 1). A new Random is
                // made on each call.
                coordinates.Add(new SprayCoordinate { X = x, Y = z, Data = new SprayData { State = 100, Value = 1.0 - (random.NextDouble() * 0.25) } });
            }

            return coordinates;
        }
    }
}
