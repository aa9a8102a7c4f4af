<?xml version="1.0" encoding="utf-8"?>
<Palette>
  <PieceParts>
    <Part ID="1" Category="板材" PartCode="PL" LocalName="钢板" GlobalName="STEEL PLATE" MaterialCode="STL" Material="45#,P20,718H" Process="铣床,线割" Specification="&lt;X&gt;*&lt;Y&gt;*&lt;Z&gt;" Supplier="宝钢" Purchase="采购" Search="钢板,板材" SelectMode="1" ReferenceCSYS="2" BlankType="1" Multiple="0" Clearance="1,1,1,1,1,1" Precision="0.5,0.5,0.5" />
    <Part ID="2" Category="钢件" PartCode="PL" LocalName="模板" GlobalName="MOLD PLATE" MaterialCode="STL" Material="P20,718H" Process="铣床,磨床" Specification="&lt;X:5&gt;*&lt;Y:5&gt;*&lt;Z:5&gt;" Comment="精加工" Purchase="自制" Search="模板,钢板" SelectMode="1" ReferenceCSYS="2" BlankType="1" Multiple="0" Clearance="2,2,1,2,2,1" Precision="1,1,1" />
    <Part ID="3" Category="型材" PartCode="RB" LocalName="圆棒" GlobalName="ROUND BAR" MaterialCode="STL" Material="45#,SKD61" Process="车床" Specification="D&lt;D&gt;*&lt;L&gt;" Supplier="宝钢" Purchase="采购" Search="圆棒,圆料" SelectMode="1" ReferenceCSYS="2" BlankType="2" Multiple="0" Clearance="2,2,1,0,0,1" Precision="1,1,1" />
    <Part ID="4" Category="外购" PartCode="SC" LocalName="杯头螺丝" GlobalName="SOCKET HEAD CAP SCREW" MaterialCode="SCR" Material="SCM435" Process="外购" Specification="SC_M&lt;d1&gt;*&lt;l1&gt;" Supplier="米思米" Purchase="采购" Search="螺丝,内六角" SelectMode="1" ReferenceCSYS="3" BlankType="2" Multiple="0" />
    <Part ID="5" Category="外购" PartCode="PSC" LocalName="平头螺丝" GlobalName="FLAT HEAD SCREW" MaterialCode="PSC" Material="SCM435" Process="外购" Specification="PSC_M&lt;d1&gt;*&lt;l1&gt;" Supplier="米思米" Purchase="采购" Search="螺丝,沉头" SelectMode="1" ReferenceCSYS="3" BlankType="2" Multiple="0" />
    <Part ID="6" Category="外购" PartCode="JSC" LocalName="无头螺丝" GlobalName="SET SCREW" MaterialCode="JSC" Material="SCM435" Process="外购" Specification="JSC_M&lt;d1&gt;*&lt;l1&gt;" Supplier="米思米" Purchase="采购" Search="螺丝,止付" SelectMode="1" ReferenceCSYS="3" BlankType="2" Multiple="0" />
    <Part ID="7" Category="标准件" PartCode="EP" LocalName="顶针" GlobalName="EJECTOR PIN" MaterialCode="SKD" Material="SKD61" Process="外购" Specification="EP&lt;D&gt;*&lt;L&gt;" Supplier="米思米" Purchase="采购" Search="顶针" SelectMode="1" ReferenceCSYS="3" BlankType="3" Multiple="0" Clearance="0,0,0,0,0,0" Precision="0.5,0.5,0.5" />
    <Part ID="8" Category="标准件" PartCode="SP" LocalName="射销" GlobalName="SHOT PIN" MaterialCode="SKD" Material="SKD61" Process="外购" Specification="SP&lt;D&gt;*&lt;L&gt;" Supplier="米思米" Purchase="采购" Search="顶针,射销" SelectMode="1" ReferenceCSYS="3" BlankType="3" Multiple="0" Clearance="0,0,0,0,0,0" Precision="0.5,0.5,0.5" />
  </PieceParts>
  <Materials>
    <Material ID="1" LocalName="45#" Name="S45C" Hardness="HB170-220" Supplier="宝钢" Process="铣床,车床" Density="7.85" GapCompensation="0" />
    <Material ID="2" LocalName="P20" Name="P20" Hardness="28-32" Supplier="一胜百,宝钢" Process="铣床,线割" Density="7.85" GapCompensation="0" />
    <Material ID="3" LocalName="718H" Name="718H" Hardness="33-37" Supplier="一胜百" Process="铣床,线割" Density="7.85" GapCompensation="1" />
    <Material ID="4" LocalName="SKD61" Name="SKD61" Hardness="48-52" Supplier="大同" Process="车床,线割" Density="7.8" GapCompensation="0.5" />
    <Material ID="5" LocalName="SCM435" Name="SCM435" Hardness="38-43" Density="7.85" GapCompensation="0" />
  </Materials>
  <Margins>
    <Margin ID="1" Process="铣床" MinLength="0" MaxLength="100" GapCompensation="2" />
    <Margin ID="2" Process="铣床" MinLength="100" MaxLength="300" GapCompensation="3" />
    <Margin ID="3" Process="铣床" MinLength="300" GapCompensation="5" />
    <Margin ID="4" Process="线割" MinLength="0" GapCompensation="0" />
    <Margin ID="5" Process="车床" MinLength="0" GapCompensation="2" />
  </Margins>
  <InchConversions>
    <InchConversion ID="1" Inch="1/4&quot;" Metric="6.35" Type="" />
    <InchConversion ID="2" Inch="1/2&quot;" Metric="12.7" Type="" />
    <InchConversion ID="3" Inch="1&quot;" Metric="25.4" Type="" />
    <InchConversion ID="4" Inch="1/4-20UNC" Metric="6" Type="M" />
    <InchConversion ID="5" Inch="1/2-13UNC" Metric="12" Type="M" />
  </InchConversions>
  <CMatchs>
    <CMatch ID="1" LocalName="钢板" PartCode="PL" Specification="&lt;X&gt;*&lt;Y&gt;*&lt;Z&gt;" Material="P20" Size="200*150*30" X="200" Y="150" Z="30" />
  </CMatchs>
</Palette>
