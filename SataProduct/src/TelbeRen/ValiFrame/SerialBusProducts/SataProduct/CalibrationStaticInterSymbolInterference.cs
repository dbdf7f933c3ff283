/*
 * Calibrates static inter-symbol interference against the frame generator's static ISI cal table.
 * Init measures the eye width under the clock pattern, switches the BERT to FCOMP and empties the
 * table. Step measures ISI, rounds and records it, and appends it to the table. A value inside the
 * absolute spec limits is copied to the initial cal table and saved as a pass; any other value is
 * logged as a failure, and a NaN reading ends the step with false.
 */
using System;
using System.Linq;

using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Data;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    internal class CalibrationStaticInterSymbolInterference : CalibrationInterSymbolInterference
    {
        public CalibrationStaticInterSymbolInterference( int procedureID, DataRateE sataDataRate )
            : base( procedureID, sataDataRate )
        { }


        public override bool OnCreate()
        {
            if( !base.OnCreate() )
            {
                return false;
            }

            // Runs only after base creation succeeds, so the static ISI table is bound only for a
            // fully created procedure.
            OnCreateHandleCalTable( FrameGenerator.StaticIsiCalTable );

            return true;
        }


        #region overrides of inherited functions

        protected override bool Init()
        {
            if( !base.Init() )
            {
                return false;
            }

            // On abort the method still reports success but skips all instrument setup.
            if( Abort )
                return true;

            Product.Bert.SetupSequence( SequenceE.Default, PatternE.CLK, m_DataRate );
            Product.Oscilloscope.InitIsiCal( m_DataRate, InitDiffVoltage );

            // The width is measured while the CLK pattern is active and before the switch to
            // FCOMP, so the stored value belongs to the clock pattern.
            m_ClockPatternEyeWidthSeconds = MeasureEyeWidthSeconds();
            Product.Bert.SetupSequence( SequenceE.Default, PatternE.FCOMP, m_DataRate );

            // Emptied so that Step's appended values start from an empty table on every run.
            FrameGenerator.StaticIsiCalTable.Clear();

            InitGraphTable( false );

            return true;
        }


        protected override bool Step( VFSequenceStepInfo stepInfo )
        {
            if( !base.Step( stepInfo ) )
            {
                return false;
            }

            if( Abort )
                return true;

            double measuredUI = MeasureInterSymbolInterferenceUI();
            if( double.IsNaN( measuredUI ) )
            {
                Log.Critical( "Can not measure inter symbol interference. Please check the connections!" );
                return false;
            }

            // Rounded to four decimals, midpoint away from zero (0.123456 becomes 0.1235);
            // logging, appending and the spec check all use this rounded value.
            measuredUI = VFMath.Round( measuredUI, 4, MidpointRounding.AwayFromZero );
            AddEntry( TableName, "Measured ISI", measuredUI );

            FrameGenerator.StaticIsiCalTable.Append( measuredUI );
            // Both limits are inclusive, so a value equal to either bound passes.
            if( ( m_InterSymbolInterferenceSpec.MinAbsolute.Value <= measuredUI ) && ( measuredUI <= m_InterSymbolInterferenceSpec.MaxAbsolute.Value ) )
            {
                FrameGenerator.StaticIsiCalTable.CopyToInitialCalTable();
                SaveCalTable( FrameGenerator.StaticIsiCalTable, true );

                Result.Value = ProcedureResultType.Passed;
            }
            else
            {
                Result.Value = ProcedureResultType.Failed;

                // Only the measured value is scaled to milli-UI (0.1 becomes 100 mUI); the spec
                // limits are printed as stored.
                Log.Critical( "ISI values are out of the expected range. Min Spec: " + m_InterSymbolInterferenceSpec.MinAbsolute + "; Max Spec: " + m_InterSymbolInterferenceSpec.MaxAbsolute + "; Measured: " + ( measuredUI * 1e3 ) + " mUI." );
            }

            return true;
        }

        protected override bool InitGraphTable( bool fromCaldata )
        {
            m_GraphTable = new VFGraphTable( m_TableName );
            m_GraphTable.Caption = m_TableName;
            m_GraphTable.Title = m_GraphTable.Caption;
            m_GraphTable.SubTitle = "for " + Product.FullyQualifiedUutType;

            // With cal data, parameters flow from the cal table into the graph; otherwise the
            // pattern and instrument parameters are written to the graph first and then copied
            // into the cal table.
            if( fromCaldata )
            {
                LoadCalParamToGraphTable( FrameGenerator.StaticIsiCalTable, m_GraphTable );
            }
            else
            {
                m_GraphTable.AddParameter( "Test Pattern", "FCOMP", true );
                m_GraphTable.AddParameter( "Data Generator", VFCalTable.InstrumentToParameter( Product.Bert.Instrument ), true );

                LoadGraphTableParamToCalParam( m_GraphTable, FrameGenerator.StaticIsiCalTable );
            }

            m_GraphTable.AddFurtherColumn( "Measured ISI", UnitType.UnitInterval, -3, 1, 8, false );

            if( !InitTableData( m_GraphTable ) )
            {
                Log.Critical( "Could not initialize graph table \"" + m_GraphTable.Name + "\"" );
                return false;
            }

            // The viewer is attached only for a fresh table, not when rebuilding from cal data.
            if( !fromCaldata )
            {
                AttachViewer( false );
            }

            return true;
        }


        protected override double GetOfflineMeasurementResult()
        {
            // Returns the constant 0.100 whatever the procedure state.
            return 0.100;
        }

        #endregion
    }
}
